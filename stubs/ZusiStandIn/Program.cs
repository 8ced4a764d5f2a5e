// Stand-in for Zusi 3, the train simulator, which can't be had here: a console server that speaks
// Zusi's TCP node format on 127.0.0.1 (port 1436, or the first argument). It answers the hello and
// the data requests, then sends the requested cab data from a small drive model a few times a
// second, and prints every command it receives. It is not Zusi and simulates no route.
using System.Net;
using System.Net.Sockets;
using System.Text;

int port = args.Length > 0 ? int.Parse(args[0]) : 1436;
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Zusi stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = listener.AcceptTcpClient();
    Console.WriteLine("Client connected");
    _ = Task.Run(() => new Session(client).Run());
}

/// <summary>
/// One client: reads its messages, answers them and, once data was requested, drives.
/// </summary>
class Session(TcpClient client)
{
    readonly NetworkStream stream = client.GetStream();
    readonly List<short> requested = [];
    readonly Dictionary<short, byte[]> hello = [];
    readonly DriveModel model = new();
    string loadPath;

    public void Run()
    {
        var path = new List<short>();
        try
        {
            using var rdr = new BinaryReader(stream);
            while (true)
            {
                int len = rdr.ReadInt32();
                if (len == -1)
                {
                    NodeClosed(path.ToArray());
                    path.RemoveAt(path.Count - 1);
                }
                else if (len == 0)
                    path.Add(rdr.ReadInt16());
                else
                {
                    short id = rdr.ReadInt16();
                    Attribute(path.ToArray(), id, rdr.ReadBytes(len - 2));
                }
            }
        }
        catch (Exception ex) when (ex is IOException or EndOfStreamException or ObjectDisposedException)
        {
            Console.WriteLine("Client gone");
        }
    }

    static string Text(byte[] data) => Encoding.UTF8.GetString(data);

    void Attribute(short[] path, short id, byte[] data)
    {
        switch (string.Join(",", path))
        {
            case "1,1": // HELLO
                hello[id] = data;
                break;
            case "2,3,10": // NEEDED_DATA for the cab display
                short dataId = BitConverter.ToInt16(data);
                requested.Add(dataId);
                Console.WriteLine($"Data requested: id {dataId}");
                break;
            case "2,266,4" when id == 2: // Sifa
                Console.WriteLine($"Sifa {(BitConverter.ToInt16(data) == 2 ? "on" : "off")}");
                break;
            case "2,266,2" when id == 2: // PZB
                Console.WriteLine($"PZB train type {BitConverter.ToInt16(data)}");
                break;
            case "2,267,3": // load a timetable
                if (id == 1)
                    loadPath = Text(data);
                else
                    Console.WriteLine($"Load timetable {loadPath}, train {Text(data)}");
                break;
        }
    }

    void NodeClosed(short[] path)
    {
        if (path.SequenceEqual(new short[] { 1, 1 }))
        {
            Console.WriteLine($"Hello from {Text(hello.GetValueOrDefault((short)3, []))} {Text(hello.GetValueOrDefault((short)4, []))}, protocol {BitConverter.ToInt16(hello.GetValueOrDefault((short)1, new byte[2]))}");
            Send(new Message().Open(1).Open(2).Byte(1, 0).Close().Close());
        }
        else if (path.SequenceEqual(new short[] { 2, 3 }))
        {
            Send(new Message().Open(2).Open(4).Byte(1, 0).Close().Close());
            model.Start();
            var timer = new System.Timers.Timer(250);
            timer.Elapsed += (s, e) =>
            {
                if (!Send(DataMessage()))
                    timer.Dispose();
            };
            timer.Start();
        }
    }

    /// <summary>
    /// DATA_FTD with a value for each requested id; Sifa (100), Zugbeeinflussung (101), Türen
    /// (102) and Zugverband (142) are nodes whose values stand in attributes inside.
    /// </summary>
    Message DataMessage()
    {
        var s = model.Step();
        var msg = new Message().Open(2).Open(10);
        foreach (short id in requested.Distinct())
        {
            switch (id)
            {
                case 100:
                    msg.Open(100).Byte(2, (byte)(s.SifaLamp ? 1 : 0)).Close();
                    break;
                case 101:
                    msg.Open(101).Word(1, s.PzbState).Close();
                    break;
                case 102:
                    msg.Open(102).Byte(2, (byte)(s.Speed == 0 ? 1 : 0)).Byte(3, 0).Close();
                    break;
                case 142:
                    msg.Open(142).Open(1).Text(1, "BR 146").Word(2, 6).Close().Close();
                    break;
                default:
                    msg.Single(id, id switch
                    {
                        1 => s.Speed,
                        2 => s.HllPressure,
                        9 or 124 or 11 or 126 => s.Force,
                        15 or 130 => s.Speed * 40,
                        16 => s.Time.Hours,
                        17 => s.Time.Minutes + s.Time.Seconds / 60f,
                        21 or 133 => s.Fahrstufe,
                        23 => DriveModel.CruiseSpeed,
                        25 => s.Distance,
                        29 => 0,
                        49 => s.Height,
                        54 => 1,
                        77 => DriveModel.LineSpeed,
                        97 => 12.5f + s.Distance / 1000f,
                        _ => 0
                    });
                    break;
            }
        }
        return msg.Close().Close();
    }

    bool Send(Message msg)
    {
        try
        {
            lock (stream)
                stream.Write(msg.Bytes());
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

/// <summary>
/// Builds one message in Zusi's node format (little-endian).
/// </summary>
class Message
{
    readonly MemoryStream buffer = new();
    readonly BinaryWriter w;
    public Message() => w = new BinaryWriter(buffer);
    public Message Open(short id) { w.Write(0); w.Write(id); return this; }
    public Message Close() { w.Write(-1); return this; }
    Message Attr(short id, byte[] data) { w.Write(data.Length + 2); w.Write(id); w.Write(data); return this; }
    public Message Byte(short id, byte value) => Attr(id, [value]);
    public Message Word(short id, short value) => Attr(id, BitConverter.GetBytes(value));
    public Message Single(short id, float value) => Attr(id, BitConverter.GetBytes(value));
    public Message Text(short id, string value) => Attr(id, Encoding.UTF8.GetBytes(value));
    public byte[] Bytes() { w.Flush(); return buffer.ToArray(); }
}

/// <summary>
/// A train that starts, runs, brakes and stands, over and over: speed in m/s from the phase,
/// distance integrated from speed, force and Fahrstufe from the acceleration.
/// </summary>
class DriveModel
{
    public const float CruiseSpeed = 30f, LineSpeed = 33.33f;
    const float Accel = 0.6f, Decel = 0.8f, StandSeconds = 15f, CruiseSeconds = 60f, Mass = 400000f;
    static readonly TimeSpan StartTime = new(8, 0, 0);
    DateTime started, last;
    float speed, distance;

    public record State(TimeSpan Time, float Speed, float Distance, float Force, float Fahrstufe, float HllPressure, float Height, bool SifaLamp, short PzbState);

    public void Start() => started = last = DateTime.Now;

    public State Step()
    {
        var now = DateTime.Now;
        float dt = (float)(now - last).TotalSeconds;
        last = now;
        float t = (float)(now - started).TotalSeconds;
        float accelEnd = CruiseSpeed / Accel, cruiseEnd = accelEnd + CruiseSeconds, brakeEnd = cruiseEnd + CruiseSpeed / Decel;
        float phase = t % (brakeEnd + StandSeconds);
        float a = phase < accelEnd ? Accel : phase < cruiseEnd ? 0 : phase < brakeEnd ? -Decel : 0;
        speed = Math.Clamp(speed + a * dt, 0, CruiseSpeed);
        if (phase >= brakeEnd)
            speed = 0;
        distance += speed * dt;
        // Running resistance while cruising, the acceleration's force otherwise.
        float force = a == 0 && speed > 0 ? 20000f : Mass * a;
        return new State(
            StartTime + TimeSpan.FromSeconds(t),
            speed,
            distance,
            force,
            force > 0 ? MathF.Round(force / Mass / Accel * 40) : 0,
            a < 0 ? 5f - 0.5f * Math.Min(1, (phase - cruiseEnd) / 5f) : 5f,
            100f + 5f * MathF.Sin(distance / 2000f),
            t % 40 >= 30,
            (short)(a < 0 ? 2 : 0));
    }
}
