/*
 * One timetable row that BuchFahrplan.Load fills from the timetable XML. It holds position and
 * distance fields, display flags, and the Name, Ankunft and Abfahrt members inherited from
 * FahrplanEintrag. Two small lookup tables map IconNr and SignalType to display symbols. Derived
 * properties then decide whether the row is a halt, is drawn struck through, or has nothing worth
 * showing.
 */
namespace ZUSIBU.Classes
{
    using System.Collections.Generic;

    public class BetriebsStelle : FahrplanEintrag
    {
        public const int GSM = 1;
        public const int GNT_ANFANG = 3;
        public const int GNT_ENDE = 4;
        public const char SAEGELINIE = '︴';
        public float KM;
        public float KMNeu;
        public float MaxKM;
        /// <summary>
        /// Set by BuchFahrplan.Load as this row's LaufWeg minus the LaufWeg of the previous kept
        /// row; the first kept row leaves it at 0.
        /// </summary>
        public float Entfernung;         // errechnet
        public float LaufWeg;
        public string NameRechts;
        public bool TunnelAnfang;
        public bool TunnelEnde;
        public bool RichtungsWechsel;
        public bool bGsm;
        public int nRglGl;
        public int SignalType;
        public int SaegeLinien;
        public int IconNr;
        public int VMaxTyp;
        public int FplSprung;

        /// <summary>
        /// True only when the row has no name, no GSM flag, no speed, no time, no mapped icon and
        /// no KMNeu. Load uses this to decide whether a row can be dropped.
        /// </summary>
        public bool NothingSpecial => string.IsNullOrEmpty(Name) && !bGsm && MaxKM == 0 && !HasAnyDate && string.IsNullOrEmpty(IconSymbol) && KMNeu == 0;

        /// <summary>
        /// Lookup that returns string.Empty for unknown ids instead of throwing, so IconSymbol and
        /// SignalName can be read for any IconNr or SignalType.
        /// </summary>
        private class SymbolDict : Dictionary<int, string>
        {
            public string GetValue(int nSignalID)
            {
                if (!ContainsKey(nSignalID))
                {
                    return string.Empty;
                }
                else
                {
                    return this[nSignalID];
                }
            }
        }

        static SymbolDict IconSymbols = new SymbolDict
        {
            {1, "☎" },
            {3, "GNT" },
            {4, "GNT" },
            {5, "LZB" },
            {6, "LZB" },
            {7, "▽" },
            {8, "├" },
            { 17, "¥" },
            { 18, "🛈" },
            { 19, "🛈" },
            { 20, "ZS" },
            { 21, "ZS" },
            { 26, "←" },
            { 27, "←" },
            { 31, "→" },
        };

        static SymbolDict SignalSymbols = new SymbolDict
        {
            {7, "Esig" },
            {8, "Zsig" },
            {9, "Asig" },
            {10, "Bksig" },
        };

        public string IconSymbol => IconSymbols.GetValue(IconNr);
        public string SignalName => SignalSymbols.GetValue(SignalType);
        public bool IsSignal => SignalSymbols.ContainsKey(SignalType);
        /// <summary>
        /// A halt needs a valid arrival and a departure that is not earlier than it. For example,
        /// Ankunft 10:02 with Abfahrt 10:03 is a halt, but Abfahrt 10:01 is not.
        /// </summary>
        public bool IstHalt => Ankunft.IsValid() && Abfahrt >= Ankunft;
        public bool Strikeout => IconNr == GNT_ENDE || IconNr == 6 || IconNr == 20 || IconNr == 19 || TunnelEnde;
        public bool HasAnyDate => Ankunft.IsValid() || Abfahrt.IsValid();
        /// <summary>
        /// Any positive VMaxTyp counts here, not just one particular value.
        /// </summary>
        public bool IsInverse => VMaxTyp > 0;
    }
}
