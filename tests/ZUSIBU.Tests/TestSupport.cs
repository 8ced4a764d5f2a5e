using System.IO;
using System.Net;
using System.Net.Sockets;
using ZUSIBU.Classes;
using ZUSIBU.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZUSIBU.Tests;

/// <summary>
/// Zusi's node format for the expected bytes, the test data folder and a window to run in.
/// </summary>
internal static class TestSupport
{
    public static readonly string DataFolder = Path.Combine(Path.GetDirectoryName(typeof(TestSupport).Assembly.Location), "ZusiData");

    public static byte[] Node(short id, params byte[][] content) =>
        [.. BitConverter.GetBytes(0), .. BitConverter.GetBytes(id), .. content.SelectMany(c => c), .. BitConverter.GetBytes(-1)];

    public static byte[] Attr(short id, byte[] data) => [.. BitConverter.GetBytes(data.Length + 2), .. BitConverter.GetBytes(id), .. data];

    public static byte[] Word(short id, short value) => Attr(id, BitConverter.GetBytes(value));

    public static byte[] Text(short id, string value) => Attr(id, System.Text.Encoding.UTF8.GetBytes(value));

    public static byte[] Read(Stream stream, int count)
    {
        var data = new byte[count];
        for (int read = 0; read < count;)
            read += stream.Read(data, read, count - read);
        return data;
    }

    /// <summary>
    /// Runs the window's message loop until done holds or five seconds have passed.
    /// </summary>
    public static void Pump(Func<bool> done)
    {
        var until = DateTime.Now.AddSeconds(5);
        while (!done() && DateTime.Now < until)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// A main window with settings for the test data folder and a listener in place of Zusi.
    /// </summary>
    public static ZUSIBUForm MainForm(TcpListener listener = null)
    {
        SettingsIO.ReadData<ZUSIBUSettings>();
        var sett = new ZUSIBUSettings { ZusiDataFolder = DataFolder, ZUSIPort = ((IPEndPoint)listener?.LocalEndpoint)?.Port ?? 1 };
        SettingsIO.WriteData(sett);
        var form = new ZUSIBUForm();
        if (listener is null)
        {
            ZUSIBUGlobals.MainForm = form;
            ZUSIBUGlobals.ZUSIBUSettings = sett;
            form.FPNDict = new FPNDict();
            form.Zuege = new ZuegeCls();
            form.Strecken = new Strecken();
        }
        return form;
    }

    /// <summary>
    /// Starts the main window against a listener in place of Zusi; zusi is its side of the connection.
    /// </summary>
    public static ZUSIBUForm Started(out TcpClient zusi)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var accepted = listener.AcceptTcpClientAsync();
        var form = MainForm(listener);
        form.Show();
        zusi = accepted.Result;
        listener.Stop();
        return form;
    }

    /// <summary>
    /// Collects the test data folder into the window's collections.
    /// </summary>
    public static ZUSIBUForm Collected()
    {
        var form = MainForm();
        var done = new ManualResetEventSlim();
        new ZUSIDataCollector().Collect(form.Zuege, form.FPNDict, form.Strecken, done.Set);
        Pump(() => done.IsSet);
        Assert.True(done.IsSet);
        return form;
    }
}
