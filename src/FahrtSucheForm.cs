/*
 * A search dialog over the trains the main window shows, with one minimum/maximum pair each for
 * mass, length, halts, departure hour and duration. The constructor fills the boxes from the
 * criteria saved in Settings, or from defaults that let every train through, converting mass from
 * kg to t. Search reads the boxes back and saves them to Settings. It then keeps each applicable
 * train whose BuchFahrplan matches, listing it with its start time and duration. Selecting a
 * listed trip shows its Buchfahrplan in the main window.
 */
using ZUSIBU.Classes;
using ZUSIBU.Common;

namespace ZUSIBU;

/// <summary>
/// Searches the shown trains by mass, length, halts, departure hour and duration.
/// </summary>
public class FahrtSucheForm : ZUSIBaseDlg
{
    /// <summary>
    /// Search criteria, kept in the settings. Masse is in kg, as BuchFahrplan stores it; the
    /// defaults let every train through.
    /// </summary>
    public class FahrtSuchData
    {
        public int MasseMin;
        /// <summary>
        /// 99,999 t as 99,999,000 kg, which the constructor divides back to the box maximum of
        /// 99,999.
        /// </summary>
        public int MasseMax = MAXMASSE * 1000;
        public int LaengeMin;
        public int LaengeMax = MAXLAENGE;
        public int HaltZahlMin;
        public int HaltZahlMax = MAXHALTE;
        public int AbFahrtMin;
        /// <summary>
        /// An hour range of 0 to 24 covers the whole day.
        /// </summary>
        public int AbFahrtMax = 24;
        public int DauerMin;
        public int DauerMax = MAXDAUER;
    }

    /// <summary>
    /// These limits serve both as the boxes' Maximum and as the default upper bounds.
    /// </summary>
    private const int MAXMASSE = 99999, MAXLAENGE = 9999, MAXHALTE = 999, MAXDAUER = 9999;

    /// <summary>
    /// Each box is a separate instance from NewNud, with the default Minimum of 0.
    /// </summary>
    internal readonly NumericUpDown nudMasseMin = NewNud(MAXMASSE), nudMasseMax = NewNud(MAXMASSE), nudLaengeMin = NewNud(MAXLAENGE), nudLaengeMax = NewNud(MAXLAENGE),
                                    nudHalteMin = NewNud(MAXHALTE), nudHalteMax = NewNud(MAXHALTE), nudAbfahrtMin = NewNud(24), nudAbfahrtMax = NewNud(24),
                                    nudDauerMin = NewNud(MAXDAUER), nudDauerMax = NewNud(MAXDAUER);
    internal readonly ListBox lbFahrten = new() { Width = 520, Height = 220 };
    private readonly ZUSIBUForm main;

    public FahrtSucheForm(ZUSIBUForm mainForm)
    {
        main = mainForm;
        Text = "Search trips";
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        var tbl = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Dock = DockStyle.Top };
        void AddRow(string name, NumericUpDown min, NumericUpDown max)
        {
            tbl.Controls.AddRange([new Label { Text = name, AutoSize = true }, min, max]);
            min.MouseWheel += ZUSIBUGlobals.ScrollHandlerFunction;
            max.MouseWheel += ZUSIBUGlobals.ScrollHandlerFunction;
        }
        AddRow("Masse (t)", nudMasseMin, nudMasseMax);
        AddRow("Länge (m)", nudLaengeMin, nudLaengeMax);
        AddRow("Halte", nudHalteMin, nudHalteMax);
        AddRow("Abfahrt (h)", nudAbfahrtMin, nudAbfahrtMax);
        AddRow("Dauer (min)", nudDauerMin, nudDauerMax);
        var btnSearch = new Button { Text = "Search", AutoSize = true };
        tbl.Controls.Add(btnSearch);
        var pnl = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
        pnl.Controls.AddRange([tbl, lbFahrten]);
        Controls.Add(pnl);

        // Without saved criteria, the defaults from FahrtSuchData are used.
        var data = Settings.FahrtSuchData ?? new FahrtSuchData();
        // Integer division from kg to whole tonnes, for example 1,500,499 kg shows as 1500.
        nudMasseMin.Value = data.MasseMin / 1000;
        nudMasseMax.Value = data.MasseMax / 1000;
        nudLaengeMin.Value = data.LaengeMin;
        nudLaengeMax.Value = data.LaengeMax;
        nudHalteMin.Value = data.HaltZahlMin;
        nudHalteMax.Value = data.HaltZahlMax;
        nudAbfahrtMin.Value = data.AbFahrtMin;
        nudAbfahrtMax.Value = data.AbFahrtMax;
        nudDauerMin.Value = data.DauerMin;
        nudDauerMax.Value = data.DauerMax;

        btnSearch.Click += (s, e) => Search();
        lbFahrten.SelectedIndexChanged += (s, e) =>
        {
            // The type check also skips the empty selection left when the list is cleared.
            if (lbFahrten.SelectedItem is Fahrt fahrt)
                main.ShowBuchfahrplan(fahrt.ZugDaten);
        };
    }

    private static NumericUpDown NewNud(int max) => new() { Maximum = max, Width = 80 };

    /// <summary>
    /// ToString is what the list shows, for example "&lt;train&gt; - 06:15 - 95 min". Minutes are
    /// truncated, so 95.9 gives 95.
    /// </summary>
    private class Fahrt(ZugDaten zd, DateTime start, TimeSpan dur)
    {
        public ZugDaten ZugDaten = zd;
        public override string ToString() => $"{ZugDaten} - {start:HH:mm} - {(int)dur.TotalMinutes} min";
    }

    internal void Search()
    {
        // Tonnes back to kg, so 1500 t is stored as 1,500,000 for MatchesSearch.
        var data = new FahrtSuchData
        {
            MasseMin = (int)nudMasseMin.Value * 1000,
            MasseMax = (int)nudMasseMax.Value * 1000,
            LaengeMin = (int)nudLaengeMin.Value,
            LaengeMax = (int)nudLaengeMax.Value,
            HaltZahlMin = (int)nudHalteMin.Value,
            HaltZahlMax = (int)nudHalteMax.Value,
            AbFahrtMin = (int)nudAbfahrtMin.Value,
            AbFahrtMax = (int)nudAbfahrtMax.Value,
            DauerMin = (int)nudDauerMin.Value,
            DauerMax = (int)nudDauerMax.Value
        };
        // The criteria are saved before searching, so they persist even if the search fails.
        Settings.FahrtSuchData = data;
        lbFahrten.Items.Clear();
        // An exception from any train ends the search, and the matches added so far stay in the
        // list.
        try
        {
            foreach (var zd in main.Zuege.ApplicableZuege(Settings))
            {
                var bfp = new BuchFahrplan(zd);
                if (bfp.MatchesSearch(data))
                {
                    var keyDates = bfp.KeyDates();
                    lbFahrten.Items.Add(new Fahrt(zd, keyDates.start, keyDates.dur));
                }
            }
        }
        catch (Exception ex)
        {
            main.HandleException(ex);
            return;
        }
        // Reached only when the search ran without an exception.
        if (lbFahrten.Items.Count == 0)
            main.ShowMsg("No trip matches the criteria");
    }
}
