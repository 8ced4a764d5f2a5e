/*
 * Mutable state of the driven train, with display rules derived from its drive type.
 * NeigungsWinkel keeps the last height and distance, so each call computes the gradient against
 * the previous call.
 */
namespace ZUSIBU.Classes;
public class ZugZustand
{
    private const int TUERE_SICHTBAR = 7;

    public int AFBSpeed;
    public int FahrStufe;
    public int MaxSpeed;
    public int ActualBaureihe;

    public bool AFB;
    public bool HllDruckDrop; // Hauptluftleitung DruckDrop
    public bool SIFALeuchtet;
    public bool PZBBlinkLeuchtet;

    public float HLLDruck;
    public float LastHLLDruck;
    public float SpeedM2S;
    public float LastSpeedM2S;
    public float LastDrehzahl;

    // displacement tracking
    public float CurLaufweg;
    public float ZugKraftSoll;
    public float Hour               = 0;
    public float MaxZugkraftPoss;
    public float MaxBremskraftPoss;
    public float ZugKraft;
    private float Hoehe;
    private float LastLaufweg;

    public DateTime CurTime;

    public bool LocFound;
    public ZugDaten.AntriebsArt AntriebsArt;

    private static readonly ZugDaten.AntriebsArt[] ZugTypenMitFahrhebelAndeutung =
        [ZugDaten.AntriebsArt.ElekDreh, ZugDaten.AntriebsArt.DElekDreh, ZugDaten.AntriebsArt.ElekDrehMitFahrleitungUndAkku, ZugDaten.AntriebsArt.DHydr];
    public bool DisplayFahrhebel => ZugTypenMitFahrhebelAndeutung.Contains(AntriebsArt);
    public bool UebergangsZeit => AntriebsArt == ZugDaten.AntriebsArt.ElekReihen && AFB;

    /// <summary>
    /// Doors are shown below 7 m/s (about 25 km/h), and for ElekReihen only while AFB is on.
    /// </summary>
    public bool TuereZeigen => SpeedM2S < TUERE_SICHTBAR && (AntriebsArt != ZugDaten.AntriebsArt.ElekReihen || UebergangsZeit);
    public void Reset()
    {
        // Clears only loc detection and the force maxima; all other fields keep their values.
        LocFound = false;
        MaxZugkraftPoss = MaxBremskraftPoss = 0.0f;
    }

    public float NeigungsWinkel(float fHoehe)
    {
        float fNeigung = 0;
        // No gradient is computed until a positive previous distance exists and the distance has
        // changed, which avoids division by zero; e.g. a rise of 2 m over 100 m gives 2.
        if (LastLaufweg > 0.0f && CurLaufweg != LastLaufweg)
        {
            fNeigung = (fHoehe - Hoehe) / (CurLaufweg - LastLaufweg) * 100.0f;
            // Magnitudes under 0.05 or over 5 are discarded as 0.
            if (Math.Abs(fNeigung) < 0.05f || Math.Abs(fNeigung) > 5f)
                fNeigung = 0f;
        }
        LastLaufweg = CurLaufweg;
        Hoehe = fHoehe;
        return fNeigung;
    }
}
