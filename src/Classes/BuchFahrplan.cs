/*
 * Reads one timetable XML file, named by ZugDaten.BFPPath under the configured data folder, into a
 * list of BetriebsStelle rows. It then overlays arrival and departure times from
 * ZugDaten.FahrplanEintraege. Load streams the file once: each FplZeile element starts a new row,
 * its child elements fill that row, and the FplZeile end tag decides whether the row is kept. A
 * GNT state carried across rows decides which kind of speed element counts. KeyDates derives
 * start, end, driving time and halt count from the rows, and MatchesSearch reloads the file and
 * tests these figures, plus mass and length, against search limits.
 */
namespace ZUSIBU.Classes
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using ZUSIBU.Common;

    /// <summary>
    /// Rows of one timetable file in file order. Load replaces the existing rows.
    /// </summary>
    public class BuchFahrplan : System.Collections.Generic.List<BetriebsStelle>
    {
        /// <summary>
        /// Holds the raw Masse attribute. MasseStr divides it by 1000 with integer division, so
        /// 452000 becomes SeparatedNumber(452) followed by " t".
        /// </summary>
        private int Masse;
        /// <summary>
        /// Truncated from the float Laenge attribute, so 212.7 becomes 212.
        /// </summary>
        private int Laenge;
        public float KMStart;
        public ZugDaten ZugDaten;
        public int MaterieelMaxSpeed;
        public string MasseStr => $"{ZUSIBUConvert.SeparatedNumber(Masse / 1000)} t";
        public string LaengeStr => $"{Laenge} m";

        int HaltCount => this.Count(bs => bs.IstHalt);

        /// <summary>
        /// True when the displayed Baureihe, as an int, is in ZugGruppen.GNTMaterieel. When false,
        /// Load discards GNT_ANFANG and GNT_ENDE icons.
        /// </summary>
        bool ISGNTMaterieel => ZugGruppen.GNTMaterieel.Contains(ZUSIBUConvert.BaureiheAsInt(ZugDaten.DisplayBaureihe));
        public BuchFahrplan(ZugDaten zDaten) => ZugDaten = zDaten;


        /// <summary>
        /// Clears the list first, so no earlier rows survive a reload. Returns false when BFPPath
        /// has no file name or when no row was kept; otherwise it returns true after the schedule
        /// times are applied.
        /// </summary>
        public bool Load()
        {
            Clear();
            if (!string.IsNullOrEmpty(Path.GetFileName(ZugDaten.BFPPath)))
            {
                // Turned on by a kept GNT_ANFANG icon and off by GNT_ENDE. While it is on, only
                // FplvMaxGNT speeds are taken; while it is off, only FplvMax speeds are.
                bool bGNTTime = false;
                bool bGNTMat = ISGNTMaterieel;
                // Last positive speed of a kept row, used to blank a later row that repeats the
                // same speed.
                var lastMax = -1f;
                // Last row actually added. Rows that are skipped do not update it, so distances
                // and duplicate checks always refer to a kept row.
                BetriebsStelle prevBS = null;
                var invCult = System.Globalization.CultureInfo.InvariantCulture;
                using (var xRead = XmlReader.Create(Path.Combine(ZUSIBUGlobals.ZUSIBUSettings.ZusiDataFolder, ZugDaten.BFPPath)))
                {
                    BetriebsStelle nextBS = null;
                    while (xRead.Read())
                    {
                        // Errors are caught per XML node. A bad attribute loses only the rest of
                        // that element, the error goes to MainForm.HandleException, and reading
                        // goes on.
                        try
                        {
                            switch (xRead.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (xRead.Name)
                                    {
                                        case "Buchfahrplan":
                                            // Masse and kmStart use TryParse and stay 0 on bad
                                            // input. If Laenge is missing or not a number, Parse
                                            // throws, and spMax and kmStart on this element are
                                            // not read.
                                            int.TryParse(xRead.GetAttribute("Masse"), System.Globalization.NumberStyles.Number, invCult, out Masse);
                                            Laenge = (int)float.Parse(xRead.GetAttribute("Laenge"), invCult);
                                            if (float.TryParse(xRead.GetAttribute("spMax"), invCult, out var matMaxV))
                                            {
                                                // spMax is converted with MS2KMH before it is
                                                // stored.
                                                MaterieelMaxSpeed = ZUSIBUConvert.MS2KMH(matMaxV);
                                            }
                                            float.TryParse(xRead.GetAttribute("kmStart"), System.Globalization.NumberStyles.Number, invCult, out KMStart);
                                            break;
                                        case "FplZeile":
                                            // Each FplZeile starts a fresh row; child elements up
                                            // to its end tag write into nextBS.
                                            nextBS = new BetriebsStelle();
                                            float.TryParse(xRead.GetAttribute("FplLaufweg"), System.Globalization.NumberStyles.Number, invCult, out nextBS.LaufWeg);
                                            int.TryParse(xRead.GetAttribute("FplRglGgl"), out nextBS.nRglGl);
                                            break;
                                        case "FplName":
                                            nextBS.Name = xRead.GetAttribute("FplNameText");
                                            // A name containing "GSM-R" marks the row as GSM even
                                            // without the GSM icon. The |= operator keeps an
                                            // earlier true value.
                                            nextBS.bGsm |= (!string.IsNullOrEmpty(nextBS.Name) && nextBS.Name.Contains("GSM-R"));
                                            break;
                                        case "FplNameRechts":
                                            nextBS.NameRechts = xRead.GetAttribute("FplNameText");
                                            break;
                                        case "FplvMax":
                                        case "FplvMaxGNT":
                                            // Takes the element only when its kind matches the
                                            // current GNT state: FplvMaxGNT inside a GNT section,
                                            // FplvMax outside it. The other kind is ignored.
                                            if ((xRead.Name == "FplvMaxGNT") == bGNTTime)
                                            {
                                                // If parsing fails, TryParse leaves MaxKM at 0, so
                                                // the row carries no speed.
                                                if (float.TryParse(xRead.GetAttribute("vMax"), invCult, out nextBS.MaxKM))
                                                {
                                                    nextBS.MaxKM = ZUSIBUConvert.MS2KMH(nextBS.MaxKM);
                                                }
                                                int.TryParse(xRead.GetAttribute("vMaxTyp"), out nextBS.VMaxTyp);
                                            }
                                            break;
                                        case "FplSignaltyp":
                                            // When the row has no name yet, the signal
                                            // abbreviation becomes its name; for example,
                                            // SignalType 7 gives "Esig". A later FplName element
                                            // overwrites it.
                                            nextBS.SignalType = int.Parse(xRead.GetAttribute("FplSignaltypNr"));
                                            if (string.IsNullOrEmpty(nextBS.Name))
                                            {
                                                nextBS.Name = nextBS.SignalName;
                                            }
                                            break;
                                        case "Fplkm":
                                            float.TryParse(xRead.GetAttribute("FplkmNeu"), System.Globalization.NumberStyles.Number, invCult, out nextBS.KMNeu);
                                            float.TryParse(xRead.GetAttribute("km"), System.Globalization.NumberStyles.Number, invCult, out nextBS.KM);
                                            int.TryParse(xRead.GetAttribute("FplSprung"), out nextBS.FplSprung);

                                            break;
                                        case "FplRichtungswechsel":
                                            nextBS.RichtungsWechsel = true;
                                            break;
                                        case "FplTunnel":
                                            // Tunnel rows replace any name with the tunnel mark. A
                                            // tunnel start appends FplNameText; a tunnel end
                                            // stores the tunnel length on the most recent start
                                            // row.
                                            nextBS.Name = "∩";
                                            if (nextBS.TunnelAnfang = "1".Equals(xRead.GetAttribute("FplTunnelAnfang")))
                                            {
                                                nextBS.Name += $" {xRead.GetAttribute("FplNameText")}";
                                            }
                                            else
                                            {
                                                nextBS.TunnelEnde = true;
                                                var lastTA = this.LastOrDefault(bs => bs.TunnelAnfang);
                                                if (lastTA != null)
                                                {
                                                    // The length is the difference in LaufWeg. For
                                                    // example, an end at 1850 and a start at 1200 give
                                                    // SeparatedNumber(650), shown as the start row's
                                                    // right-hand text.
                                                    lastTA.NameRechts = ZUSIBUConvert.SeparatedNumber(nextBS.LaufWeg - lastTA.LaufWeg);
                                                }
                                            }
                                            break;
                                        case "FplAnk":
                                            // Arrival is read unless FplEintrag parses to
                                            // DontShow. A missing or non-numeric FplEintrag still
                                            // reads Ank.
                                            if (!int.TryParse(xRead.GetAttribute("FplEintrag"), out nextBS.FPLEintragInt) || nextBS.FPLEintrag != FahrplanEintrag.FPLEintragValue.DontShow)
                                            {
                                                DateTime.TryParse(xRead.GetAttribute("Ank"), out nextBS.Ankunft);
                                            }
                                            break;
                                        case "FplAbf":
                                            DateTime.TryParse(xRead.GetAttribute("Abf"), out nextBS.Abfahrt);
                                            break;
                                        case "FplSaegelinien":
                                            int.TryParse(xRead.GetAttribute("FplAnzahl"), out nextBS.SaegeLinien);
                                            break;
                                        case "FplIcon":
                                            nextBS.IconNr = int.Parse(xRead.GetAttribute("FplIconNr"));
                                            // Without GNT material, GNT start and end icons are
                                            // cleared, and neither bGNTTime nor bGsm changes.
                                            if ((!bGNTMat && (nextBS.IconNr == BetriebsStelle.GNT_ANFANG || nextBS.IconNr == BetriebsStelle.GNT_ENDE)))
                                            {
                                                nextBS.IconNr = 0;
                                                break;
                                            }
                                            // Assigning instead of OR-ing means a later non-GSM
                                            // icon clears a GSM flag set earlier from the name.
                                            nextBS.bGsm = nextBS.IconNr == BetriebsStelle.GSM;
                                            // GNT_ANFANG switches GNT speed reading on for the
                                            // following speed elements, and GNT_ENDE switches it
                                            // off. Other icons leave the state unchanged.
                                            bGNTTime |= nextBS.IconNr == BetriebsStelle.GNT_ANFANG;
                                            bGNTTime &= nextBS.IconNr != BetriebsStelle.GNT_ENDE;
                                            break;
                                    }
                                    break;
                                case XmlNodeType.EndElement:
                                    // Rows whose FplRglGgl is 3 are never kept and do not advance
                                    // prevBS or lastMax.
                                    if (xRead.Name == "FplZeile" && nextBS.nRglGl != 3)
                                    {
                                        // Blanks a speed equal to the last kept one, so 160 after
                                        // 160 becomes 0 and only changes are shown. This can also
                                        // make the row NothingSpecial.
                                        nextBS.MaxKM = nextBS.MaxKM == lastMax ? 0 : nextBS.MaxKM;
                                        if (prevBS != null)
                                        {
                                            nextBS.Entfernung = nextBS.LaufWeg - prevBS.LaufWeg;
                                        }
                                        // Skips a row that has nothing special and either has no
                                        // saw lines or follows a row that has them, so a run of
                                        // saw-line rows keeps only its first. Also skips a row
                                        // with the same KM and the same non-empty name as the
                                        // previous kept row.
                                        if ((nextBS.NothingSpecial && (nextBS.SaegeLinien == 0 || (prevBS != null && prevBS.SaegeLinien > 0))) || (nextBS.KM == prevBS?.KM && !string.IsNullOrEmpty(nextBS.Name) && nextBS.Name == prevBS?.Name))
                                        {
                                            break;
                                        }
                                        Add(nextBS);
                                        prevBS = nextBS;
                                        // Only positive speeds update lastMax, so a repeat is
                                        // still blanked even after rows with no speed in between.
                                        if (nextBS.MaxKM > 0)
                                        {
                                            lastMax = nextBS.MaxKM;
                                        }
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            ZUSIBUGlobals.MainForm.HandleException(ex);
                        }
                    }
                }
                return ApplyFahrplanEintraege();
            }
            return false;
        }

        /// <summary>
        /// Copies times from ZugDaten.FahrplanEintraege onto rows of the same name. Of several
        /// consecutive entries with one name, only the last is used. Returns false when no rows
        /// were loaded.
        /// </summary>
        private bool ApplyFahrplanEintraege()
        {
            if (this.Any())
            {
                BetriebsStelle lastMatching = null;
                foreach (FahrplanEintrag fpe in ZugDaten.FahrplanEintraege)
                {
                    if (fpe == ZugDaten.FahrplanEintraege.Last() || (!fpe.Name.Equals(ZugDaten.FahrplanEintraege[ZugDaten.FahrplanEintraege.IndexOf(fpe) + 1].Name)))
                    {
                        // Each match must come after the previous match. For example, a station
                        // passed twice gets its earlier row for the first entry and its later row
                        // for the second.
                        var matching = this.FirstOrDefault(_bs => fpe.Name.Equals(_bs.Name) && (lastMatching == null || IndexOf(_bs) > IndexOf(lastMatching)));
                        if (matching != null)
                        {
                            // An invalid entry time keeps the row's own time. A departure is taken
                            // only if it is not earlier than the arrival, which may just have been
                            // updated.
                            matching.Ankunft = fpe.Ankunft.IsValid() ? fpe.Ankunft : matching.Ankunft;
                            matching.Abfahrt = fpe.Abfahrt.IsValid() && fpe.Abfahrt >= matching.Ankunft ? fpe.Abfahrt : matching.Abfahrt;
                            lastMatching = matching;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reloads the file on every call, then checks mass, length, halt count, start hour and
        /// duration against the search data.
        /// </summary>
        public bool MatchesSearch(FahrtSucheForm.FahrtSuchData sData)
        {
            if (Load())
            {
                var keyDates = KeyDates();
                // The start hour must be at least AbFahrtMin and below AbFahrtMax, or equal to it
                // on the full hour. With AbFahrtMax 10, a start at 10:00 passes and 10:05 fails.
                return Masse >= sData.MasseMin && Masse <= sData.MasseMax &&
                    Laenge >= sData.LaengeMin && Laenge <= sData.LaengeMax &&
                    keyDates.halts >= sData.HaltZahlMin && keyDates.halts <= sData.HaltZahlMax &&
                    keyDates.start.Hour >= sData.AbFahrtMin && keyDates.start.Hour < sData.AbFahrtMax + Convert.ToInt32(keyDates.start.Minute == 0) &&
                    (int)keyDates.dur.TotalMinutes >= sData.DauerMin && (int)keyDates.dur.TotalMinutes <= sData.DauerMax;
            }
            return false;
        }

        /// <summary>
        /// Start is the first dated row's departure, or its arrival if there is none; end is the
        /// last dated row's arrival, or its departure. Duration is end minus start minus
        /// intermediate stops longer than 2 minutes. The halt count includes every IstHalt row.
        /// With fewer than two dated rows, the duration and halt count are zero.
        /// </summary>
        public (DateTime start, DateTime end, TimeSpan dur, int halts) KeyDates()
        {
            DateTime fplStart = DateTime.MinValue, fplEnd = DateTime.MinValue;
            var bsStart = this.FirstOrDefault(bs => bs.HasAnyDate);
            if (bsStart != null)
            {
                var bsStop = this.LastOrDefault(bs => bs.HasAnyDate);
                fplStart = bsStart.Abfahrt.IsValid() ? bsStart.Abfahrt : bsStart.Ankunft;
                if (bsStop != null && bsStart != bsStop)
                {
                    fplEnd = bsStop.Ankunft.IsValid() ? bsStop.Ankunft : bsStop.Abfahrt;
                    // Stops of 2 minutes or less count as driving time. For example, intermediate
                    // stops of 1, 3 and 5 minutes remove 8 minutes; the summed minutes are
                    // truncated to an int.
                    var trueStops = new TimeSpan(0, (int)(from bs in this where bs != bsStart && bs != bsStop && bs.IstHalt select (bs.Abfahrt - bs.Ankunft).TotalMinutes).Where(p => p > 2).Sum(), 0);
                    // When the summed stops exceed the whole span, the last halt's stop time is
                    // taken back off that sum before the duration is computed.
                    if (trueStops > fplEnd - fplStart)
                    {
                        var lastHalt = this.LastOrDefault(bs => bs.IstHalt);
                        if (lastHalt != null)
                        {
                            trueStops -= (lastHalt.Abfahrt - lastHalt.Ankunft);
                        }
                    }
                    var nonTrueStops = fplEnd - fplStart - trueStops;
                    return (fplStart, fplEnd, nonTrueStops, HaltCount);
                }
            }
            return (fplStart, DateTime.MinValue, TimeSpan.Zero, 0);
        }
    }
}
