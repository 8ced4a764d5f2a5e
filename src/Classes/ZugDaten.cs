/*
 * Serializable record of one train: its type, timetable entries, path ID, Baureihe, Gattung and
 * number, plus derived flags and names. UniqueKey appends IDAdd to the display name, but IDAdd is
 * excluded from XML and so is not restored on load.
 */
using System.Xml.Serialization;

namespace ZUSIBU.Classes;
public class ZugDaten
{
    private const int MINFAHRSTUFE = 16;              // Fahrstufe minimum - Fahrhebel not worthy to display

    public enum ZugTyp
    {
        Alle = 0,
        Reise = 1,
        Guetter = 2
    }
    public enum AntriebsArt
    {   // these describe Loc Types
        None = 0,
        Einfach = 1,
        DElekDreh = 2,
        DElekGleich = 3,
        DHydr = 4,
        DMech = 5,
        ElekDreh = 6,
        ElekReihen = 7,
        ElekDrehMitFahrleitungUndAkku = 8
    }
    public int ZugTypInt;
    public FahrplanEintraege FahrplanEintraege = new FahrplanEintraege();

    public int FPNPathID;                      // Sim value aka unique identifier for each Fahrplan Path.
    public int MaxFahrStufe;
    [XmlIgnore]
    public string IDAdd;                       //  aka detection string
    public string DisplayBaureihe;
    public string BFPPath;
    public string Gattung;
    public string ZugNummer;
    public string Zuglauf;
    public int StreckeID;
    public bool DekoZug;

    /// <summary>
    /// Compares the stored integer with ZugTyp.Reise, which is 1.
    /// </summary>
    public bool ReiseZug => ZugTypInt == (int)ZugTyp.Reise;
    /// <summary>
    /// Needs Gattung to be set; a null Gattung throws.
    /// </summary>
    public bool DekoGattung => Gattung.ToLower().Contains("deko");
    /// <summary>
    /// E.g. a MaxFahrStufe of 17 shows the Fahrhebel, but 16 does not.
    /// </summary>
    public bool DisplayFahrhebel => MaxFahrStufe > MINFAHRSTUFE;
    public string FullZugName => $"{Gattung} {ZugNummer}";
    public string UniqueKey => FullZugName + IDAdd;
    public override string ToString()
    {
        return $"{FullZugName} - ({DisplayBaureihe}) - {Zuglauf}";
    }

}
