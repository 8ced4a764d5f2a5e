/*
 * Runs ZUSIDataCollector on the test data folder and on broken folders, then checks the collected
 * trains, timetable ids and routes, the copies written through SettingsIO, and how the ignore
 * lists ticked in DataForm filter the train combo box. Collection ends in a callback, so each test
 * pumps the message loop until that fires or five seconds pass.
 */
using System.IO;
using ZUSIBU.Classes;
using ZUSIBU.Common;
using static ZUSIBU.Tests.TestSupport;

namespace ZUSIBU.Tests;

public class CollectTests
{
    [Fact]
    public void CollectReadsTrainsTimetablesAndRoutes()
    {
        var form = Collected();
        var zuege = form.Zuege;
        // Two trains with the same name get a suffixed key, so the second RE 10 is stored as RE
        // 10_0.
        Assert.Equal(["RB 30", "RE 10", "RE 10_0"], zuege.Keys.OrderBy(k => k));
        int nord = form.FPNDict.Single(f => f.Value.EndsWith("Nord.fpn")).Key;
        int sued = form.FPNDict.Single(f => f.Value.EndsWith("Sued.fpn")).Key;
        // FPNDict ids are looked up by file name rather than written in, so the check holds
        // whatever order the ids are handed out in.
        Assert.Equal([nord, nord, sued], new[] { "RE 10", "RE 10_0", "RB 30" }.Select(k => zuege[k].FPNPathID));

        var re10 = zuege["RE 10"];
        Assert.Equal(@"Timetables\Nord\RE10.timetable.xml", re10.BFPPath);
        Assert.Equal(re10.BFPPath, zuege["RE 10_0"].BFPPath);
        Assert.Equal(["Ahof", "Bdorf", "Cstadt"], re10.FahrplanEintraege.Select(fe => fe.Name));
        Assert.Equal(40, re10.MaxFahrStufe);
        Assert.Equal("425", zuege["RB 30"].DisplayBaureihe);

        // RE 10 and RE 10_0 share one route, so three trains give two Strecken.
        Assert.Equal(2, form.Strecken.Count);
        Assert.Equal(re10.StreckeID, zuege["RE 10_0"].StreckeID);
        Assert.Equal(("Cstadt", "Ddorf"), (form.Strecken[zuege["RB 30"].StreckeID].Start, form.Strecken[zuege["RB 30"].StreckeID].Stop));
        // The collected data is also saved: reading it back gives the same three trains and two
        // timetables.
        Assert.Equal(3, SettingsIO.ReadData<ZuegeCls>().Count);
        Assert.Equal(2, SettingsIO.ReadData<FPNDict>().Count);
    }

    [Fact]
    public void TickedTimetablesAndBaureihenLeaveTheTrainList()
    {
        var form = Collected();
        using var dataForm = new DataForm(form);
        form.RefreshZuege();
        Assert.Equal(3, form.cbZuege.Items.Count);

        // Ticking Baureihe 146 updates the settings and the train list at once, with no extra
        // refresh call, and RB 30 is the only train not in 146.
        dataForm.clbBaureihen.SetItemChecked(dataForm.clbBaureihen.Items.IndexOf(146), true);
        Assert.Equal([146], form.Settings.IgnoreBaureihen);
        Assert.Equal(["RB 30"], form.cbZuege.Items.Cast<ZugDaten>().Select(zd => zd.FullZugName));

        int sued = form.FPNDict.Single(f => f.Value.EndsWith("Sued.fpn")).Key;
        dataForm.clbRoutes.SetItemChecked(dataForm.clbRoutes.Items.IndexOf(new KeyValuePair<int, string>(sued, form.FPNDict[sued])), true);
        Assert.Equal([sued], form.Settings.IgnoreRoutes);
        // Both ignore lists apply together, so with the Sued timetable also ignored nothing is
        // left.
        Assert.Empty(form.cbZuege.Items);

        dataForm.clbBaureihen.SetItemChecked(dataForm.clbBaureihen.Items.IndexOf(146), false);
        Assert.Empty(form.Settings.IgnoreBaureihen);
        // Unticking 146 brings back the two RE 10 trains while Sued stays ignored.
        Assert.Equal(2, form.cbZuege.Items.Count);
    }

    [Fact]
    public void MissingFolderShowsTheErrorAndFinishes()
    {
        using var form = MainForm();
        form.Show();
        form.Settings.ZusiDataFolder = "/no/such/folder";
        bool done = false;
        // The callback must still run when the folder does not exist; otherwise Pump waits the
        // full five seconds and done stays false.
        new ZUSIDataCollector().Collect(form.Zuege, form.FPNDict, form.Strecken, () => done = true);
        Pump(() => done);
        Assert.True(done);
        Assert.Contains("/no/such/folder", form.lblMsg.Text);
        Assert.Empty(form.Zuege);
    }

    [Fact]
    public void UnreadableFilesDropOnlyTheirTrain()
    {
        using var form = MainForm();
        form.Show();
        // A fresh random temp folder, so the files written below are the only data.
        form.Settings.ZusiDataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        void Write(string name, string zusi) => File.WriteAllText(Path.Combine(form.Settings.ZusiDataFolder, name), $"<Zusi>{zusi}</Zusi>");
        string Zug(string attrs, string datei, string bfp) => $"<Zug {attrs}><BuchfahrplanRohDatei Dateiname=\"{bfp}\"/><FahrzeugInfo><Datei {datei}/></FahrzeugInfo></Zug>";
        Write("A.fpn", "<Fahrplan><Datei Dateiname=\"NoName.trn\"/><Datei Dateiname=\"NoBfp.trn\"/><Datei Dateiname=\"Good.trn\"/></Fahrplan>");
        // This Datei has no Dateiname, yet IC 7 is still expected in the result.
        Write("NoName.trn", Zug("Gattung=\"IC\" Nummer=\"7\" BRAngabe=\"101\"", "", "Good.xml"));
        // Its Buchfahrplan file Missing.xml is never written, so RB 8 is dropped and that file
        // name is expected in the message.
        Write("NoBfp.trn", Zug("Gattung=\"RB\" Nummer=\"8\"", "Dateiname=\"x.st3\"", "Missing.xml"));
        Write("Good.trn", Zug("Gattung=\"RE\" Nummer=\"9\" BRAngabe=\"146\"", "Dateiname=\"x.st3\"", "Good.xml"));
        bool done = false;
        new ZUSIDataCollector().Collect(form.Zuege, form.FPNDict, form.Strecken, () => done = true);
        Pump(() => done);
        Assert.True(done);
        Assert.Equal(["IC 7", "RE 9"], form.Zuege.Keys.OrderBy(k => k));
        Assert.Contains("Missing.xml", form.lblMsg.Text);
        // Only the two readable trains reach the saved data.
        Assert.Equal(2, SettingsIO.ReadData<ZuegeCls>().Count);
    }
}
