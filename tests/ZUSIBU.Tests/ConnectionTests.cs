/*
 * Tests the link to Zusi by putting a TcpListener in its place: the bytes of the hello and the
 * data request, reading a speed, the load, Sifa and PZB commands, and the disconnect. Also covers
 * a settings round trip and the helper rules for Baureihe numbers, percentages and route ids.
 * Expected bytes are built with TestSupport's Node, Attr, Word and Text, so each message is
 * compared byte for byte.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ZUSIBU.Classes;
using ZUSIBU.Classes.ZUSITCPSocket;
using ZUSIBU.Common;
using static ZUSIBU.Tests.TestSupport;

namespace ZUSIBU.Tests;

public class ConnectionTests
{
    [Fact]
    public void StartConnectsSaysHelloRequestsDataAndReadsAnswers()
    {
        using var form = Started(out var zusi);
        var stream = zusi.GetStream();

        var name = Assembly.GetEntryAssembly().GetName();
        // The hello holds two words of value 2 and the entry assembly's name and version as text,
        // inside nodes 1 and 1.
        byte[] hello = Node(1, Node(1, Word(1, 2), Word(2, 2), Text(3, name.Name), Text(4, name.Version.ToString())));
        Assert.Equal(hello, Read(stream, hello.Length));
        // Three node openings of 6 bytes each (a 4-byte zero length and a 2-byte id) plus one
        // 8-byte word attribute make 26 bytes, which leaves the closing markers unread.
        byte[] request = Read(stream, 6 * 3 + 8);
        Assert.Equal(Node(2, Node(3, Node(10))).Take(18), request.Take(18));
        // The only requested id is 101.
        Assert.Equal(Word(1, 101), request.Skip(18));
        Assert.Equal("Connected", form.lblState.Text);
        Assert.Equal("Connected to 127.0.0.1:" + form.Settings.ZUSIPort, form.lblMsg.Text);

        byte[] speed = Node(2, Node(10, Attr(ZUSIBUConstants.GESCHWINDIGKEIT, BitConverter.GetBytes(25f))));
        stream.Write(speed, 0, speed.Length);
        // Pump waits until the form has handled the bytes; 25 m/s times 3.6 gives the 90 km/h.
        Pump(() => form.zugZustand.SpeedM2S == 25f);
        Assert.Equal("90/0 km/h", form.lblSpeed.Text);

        zusi.Close();
        // Closing Zusi's end must set the state back to not connected.
        Pump(() => form.lblState.Text != "Connected");
        Assert.Equal("Not connected", form.lblState.Text);
    }

    [Fact]
    public void StartWithoutZusiSaysNotConnected()
    {
        // The listener is never started, so connecting to its port fails.
        using var form = MainForm(new TcpListener(IPAddress.Loopback, 0));
        form.Show();
        Assert.False(ZUSIBUGlobals.ZUSIConn.Connected);
        Assert.Equal("Not connected", form.lblState.Text);
        // A message other than the base text must report the failure.
        Assert.NotEqual(UIConstants.BASEMSG, form.lblMsg.Text);
    }

    [Fact]
    public void LoadSifaAndPZBCommandsReachZusi()
    {
        using var form = Started(out var zusi);
        var stream = zusi.GetStream();
        // Drains the hello and the data request: waits for the first bytes, gives the rest 200 ms
        // to arrive, then reads everything buffered.
        Pump(() => zusi.Available > 0);
        Thread.Sleep(200);
        Read(stream, zusi.Available);

        // With no current train no command may go out, because the next read would then start with
        // bytes other than the load message.
        form.LoadInZusi();
        form.FPNDict[3] = @"\Timetables\Nord\Nord.fpn";
        form.curZug = new ZugDaten { Gattung = "RE", ZugNummer = "10", FPNPathID = 3 };
        form.LoadInZusi();
        byte[] load = Node(2, Node(0x010B, Node(3, Text(1, @"\Timetables\Nord\Nord.fpn"), Text(2, "10"))));
        Assert.Equal(load, Read(stream, load.Length));
        Thread.Sleep(200);
        // Nothing is sent beyond the load message.
        Assert.Equal(0, zusi.Available);

        form.chkSifa.Checked = false;
        byte[] sifa = Node(2, Node(0x010A, Node(4, Word(2, ZUSIBUConstants.SIFA_OFF))));
        Assert.Equal(sifa, Read(stream, sifa.Length));
        Assert.False(form.Settings.SIFA);
        form.cbPZB.SelectedItem = PZBController.PZBLevel.Unten;
        // The PZB command has the same length as the Sifa one, a two-byte word under three nodes,
        // hence sifa.Length.
        Assert.Equal(Node(2, Node(0x010A, Node(2, Word(2, (short)PZBController.PZBLevel.Unten)))), Read(stream, sifa.Length));
        Assert.Equal(PZBController.PZBLevel.Unten, form.pzbController.Level);
    }

    [Fact]
    public void SettingsAndCollectedDataRoundTrip()
    {
        SettingsIO.ReadData<ZuegeCls>(); // makes the folder on a first run, as the program's start does
        var zuege = new ZuegeCls();
        var zd = new ZugDaten { Gattung = "RE", ZugNummer = "10", FPNPathID = 2, DisplayBaureihe = "146", BFPPath = @"a\b.xml", StreckeID = 1 };
        zd.FahrplanEintraege.Add(new FahrplanEintrag { Name = "Ahof", Abfahrt = new DateTime(2024, 1, 1, 8, 0, 0) });
        zd.FahrplanEintraege.Add(new FahrplanEintrag { Name = "Bdorf", Ankunft = new DateTime(2024, 1, 1, 8, 10, 0), FPLEintragInt = 1 });
        zuege.Add(zd.UniqueKey, zd);
        SettingsIO.WriteData(zuege);
        var read = SettingsIO.ReadData<ZuegeCls>()["RE 10"];
        // Entry 1's FPLEintragInt of 1 reads back as DontShow, and its unset Abfahrt as invalid.
        Assert.Equal(("Ahof", "Bdorf"), read.FahrplanEintraege.GetStartStop());
        Assert.Equal(new DateTime(2024, 1, 1, 8, 10, 0), read.FahrplanEintraege[1].Ankunft);
        Assert.False(read.FahrplanEintraege[1].Abfahrt.IsValid());
        Assert.Equal(FahrplanEintrag.FPLEintragValue.DontShow, read.FahrplanEintraege[1].FPLEintrag);
        Assert.Equal((2, "146", @"a\b.xml", 1), (read.FPNPathID, read.DisplayBaureihe, read.BFPPath, read.StreckeID));

        SettingsIO.WriteData(new ZUSIBUSettings { Location = new Point(120, 90), IgnoreRoutes = [2], FahrtSuchData = new FahrtSucheForm.FahrtSuchData { MasseMin = 300000, AbFahrtMax = 9 } });
        var sett = SettingsIO.ReadData<ZUSIBUSettings>();
        // HaltZahlMax was never set and reads back as 999.
        Assert.Equal((new Point(120, 90), 2, 300000, 9, 999), (sett.Location, sett.IgnoreRoutes.Single(), sett.FahrtSuchData.MasseMin, sett.FahrtSuchData.AbFahrtMax, sett.FahrtSuchData.HaltZahlMax));
    }

    [Fact]
    public void ConvertRules()
    {
        // The first run of digits counts: V200.1 gives 200 and BR218x gives 218, while null or a
        // name without digits gives 0.
        Assert.Equal(200, ZUSIBUConvert.BaureiheAsInt("V200.1"));
        Assert.Equal(218, ZUSIBUConvert.BaureiheAsInt("BR218x"));
        Assert.Equal(0, ZUSIBUConvert.BaureiheAsInt(null));
        Assert.Equal(0, ZUSIBUConvert.BaureiheAsInt("Deko"));
        // Percent of the second value, held within ±100: 50 of 200 is 25, and 300 of 100 gives
        // 100.
        Assert.Equal(25, ZUSIBUConvert.PctOf(50, 200));
        Assert.Equal(100, ZUSIBUConvert.PctOf(300, 100));
        Assert.Equal(-100, ZUSIBUConvert.PctOf(-300, 100));
    }

    [Fact]
    public void StreckeIDFindsOrAddsRoutes()
    {
        var strecken = new Strecken();
        // Ids count from 1 in the order new routes appear; the reverse direction is a new route,
        // and matching ignores case.
        Assert.Equal(1, strecken.StreckeID(("Ahof", "Cstadt")));
        Assert.Equal(2, strecken.StreckeID(("Cstadt", "Ahof")));
        Assert.Equal(1, strecken.StreckeID(("AHOF", "cstadt")));
        // A missing stop, or an empty list of entries, gives -1 and adds nothing, so two routes
        // remain.
        Assert.Equal(-1, strecken.StreckeID(("Ahof", null)));
        Assert.Equal(-1, strecken.StreckeID(new FahrplanEintraege().GetStartStop()));
        Assert.Equal(2, strecken.Count);
    }
}
