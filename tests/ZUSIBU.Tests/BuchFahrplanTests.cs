/*
 * Checks how a chosen train's Buchfahrplan fills the list view, what start, end, duration and stop
 * count KeyDates reports, and which trips the search form and MatchesSearch accept, all on the
 * data that Collected reads. Each test collects anew, so a change such as the shifted departure
 * stays within that test.
 */
using ZUSIBU.Classes;
using static ZUSIBU.Tests.TestSupport;

namespace ZUSIBU.Tests;

public class BuchFahrplanTests
{
    /// <summary>
    /// Joins one sub-item column of every row with "|", so an empty cell shows as nothing between
    /// two bars.
    /// </summary>
    static string Column(ZUSIBUForm form, int col) => string.Join("|", form.lvBFP.Items.Cast<ListViewItem>().Select(i => i.SubItems[col].Text));

    [Fact]
    public void ChoosingATrainShowsItsBuchfahrplan()
    {
        var form = Collected();
        form.RefreshZuege();
        // The rows are asserted right after this selection, with no other call in between.
        form.cbZuege.SelectedItem = form.Zuege["RE 10"];

        Assert.Equal("Ahof|∩ Kopftunnel|∩||Bdorf|Cstadt", Column(form, UIConstants.NAME));
        Assert.Equal("80|||100||80", Column(form, 0));
        // Distances per row as loaded, in the program's own number format.
        Assert.Equal(string.Join("|", new[] { 0, 1200, 2450, 350, 2000, 3000 }.Select(n => ZUSIBUConvert.SeparatedNumber(n))), Column(form, UIConstants.ENTF));
        Assert.Equal($"|{ZUSIBUConvert.SeparatedNumber(2450)}||||Gleis 3", Column(form, UIConstants.NAMERECHTS));
        Assert.Equal("|||||", Column(form, UIConstants.ICON));
        Assert.Equal("08:00:00||||08:14:00|", Column(form, UIConstants.ABF));
        Assert.Equal("||||08:10:00|08:30:00", Column(form, UIConstants.ANK));
        Assert.Equal("︴︴", form.lvBFP.Items[4].SubItems[UIConstants.SAEGELINIE].Text);
        Assert.True(form.lvBFP.Items[2].SubItems[UIConstants.NAME].Font.Strikeout);
        Assert.Equal(form.lvBFP.ForeColor, form.lvBFP.Items[5].SubItems[0].BackColor);
        Assert.Equal("Gleis 3", form.lvBFP.Items[5].ToolTipText);
        Assert.Same(form.curBFP[5], form.lvBFP.BetriebStelleAt(5));
        Assert.StartsWith("412 t  180 m  160 km/h", form.lblZugInfo.Text);

        // Choosing another train replaces all rows rather than adding to them: RB 30 gives just
        // its two stations.
        form.cbZuege.SelectedItem = form.Zuege["RB 30"];
        Assert.Equal("Cstadt|Ddorf", Column(form, UIConstants.NAME));
    }

    [Fact]
    public void KeyDatesLeaveLongStopsOutOfTheDuration()
    {
        var bfp = new BuchFahrplan(Collected().Zuege["RE 10"]);
        Assert.True(bfp.Load());
        var (start, end, dur, halts) = bfp.KeyDates();
        Assert.Equal((8, 0, 8, 30), (start.Hour, start.Minute, end.Hour, end.Minute));
        // 30 min from 08:00 to 08:30, less the 4 min stop at Bdorf (08:10 to 08:14 in the rows
        // above), gives 26.
        Assert.Equal(TimeSpan.FromMinutes(26), dur);
        Assert.Equal(1, halts);
    }

    [Fact]
    public void SearchFormListsMatchingTripsAndShowsTheChosenOne()
    {
        var form = Collected();
        using var search = new FahrtSucheForm(form);
        search.nudHalteMin.Value = 1;
        search.Search();
        // Both trips of the same timetable, RE 10 and RE 10_0, match, and OrderBy makes the check
        // independent of list order.
        Assert.Equal(["RE 10 - (146) - Ahof - Cstadt - 08:00 - 26 min", "RE 10 - (146) - Ahof - Cstadt - 09:00 - 30 min"], search.lbFahrten.Items.Cast<object>().Select(i => i.ToString()).OrderBy(s => s));
        // Searching writes the form's limits back into the settings.
        Assert.Equal(1, form.Settings.FahrtSuchData.HaltZahlMin);

        search.lbFahrten.SelectedIndex = 0;
        Assert.Equal(6, form.lvBFP.Items.Count);

        search.nudMasseMin.Value = 413;
        search.Search();
        Assert.Empty(search.lbFahrten.Items);
        // The mass field is in tonnes and stored in kilograms, so 413 becomes 413000, above the
        // 412 t shown for RE 10, and the list ends empty.
        Assert.Equal(413000, form.Settings.FahrtSuchData.MasseMin);
    }

    [Fact]
    public void MatchesSearchEdges()
    {
        var re10 = Collected().Zuege["RE 10"];
        var data = new FahrtSucheForm.FahrtSuchData { AbFahrtMax = 8, MasseMax = 412800, HaltZahlMax = 1 };
        var bfp = new BuchFahrplan(re10);
        // 412800 kg still passes and 412799 fails, so the mass limit is inclusive.
        Assert.True(bfp.MatchesSearch(data));
        Assert.True(bfp.MatchesSearch(data)); // checked again, the rows are read anew
        data.MasseMax = 412799;
        Assert.False(new BuchFahrplan(re10).MatchesSearch(data));

        data.MasseMax = 412800;
        // Changes the collected train itself, and a new BuchFahrplan is built each time so the
        // changed departure is read.
        re10.FahrplanEintraege[0].Abfahrt = re10.FahrplanEintraege[0].Abfahrt.AddMinutes(1);
        // A departure of 08:01 fails AbFahrtMax 8 and passes with 9, while 08:00 passed with 8.
        Assert.False(new BuchFahrplan(re10).MatchesSearch(data));
        data.AbFahrtMax = 9;
        Assert.True(new BuchFahrplan(re10).MatchesSearch(data));
    }
}
