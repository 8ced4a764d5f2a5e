using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ZUSIBU.Classes.ZUSITCPSocket;

/// <summary>
/// A node that was opened; Path holds the nodes around it, outermost first.
/// </summary>
public class NodeEventArgs(short[] path, short id) : EventArgs
{
    public short[] Path { get; } = path;
    public short Id { get; } = id;
}

/// <summary>
/// An attribute that was read; Path holds the open nodes it stands in, outermost first.
/// </summary>
public class AttributeEventArgs(short[] path, short id, byte[] data) : EventArgs
{
    public short[] Path { get; } = path;
    public short Id { get; } = id;
    public byte[] Data { get; } = data;
}

/// <summary>
/// Zusi's node format, little-endian: a node starts with int32 0 and its int16 id and ends with
/// int32 -1; an attribute is int32 length (2 + data), int16 id, data. Strings are UTF-8.
/// </summary>
public class ZusiTcpSocket
{
    private const int NODE_START = 0;
    private const int NODE_END = -1;

    public TcpClient TcpConnection { get; set; }
    /// <summary>
    /// Events are posted here; without one they are raised on the reading thread.
    /// </summary>
    public SynchronizationContext SyncContext { get; set; }

    public event EventHandler<NodeEventArgs> NodeOpened;
    public event EventHandler<AttributeEventArgs> AttributeRead;
    public event ErrorEventHandler SocketError;

    private readonly MemoryStream _buffer = new();
    private readonly BinaryWriter _writer;
    private readonly List<short> _openNodes = [];
    private bool _buffering;

    public ZusiTcpSocket() => _writer = new BinaryWriter(_buffer);

    /// <summary>
    /// Writes until WritingEndBuffering go into one message: attributes of the same path share
    /// their nodes.
    /// </summary>
    public void WritingBeginBuffering() => _buffering = true;

    public void WritingEndBuffering()
    {
        _buffering = false;
        Flush();
    }

    public void WriteWord(short[] path, short id, short value) => WriteAttribute(path, id, BitConverter.GetBytes(value));

    public void WriteString(short[] path, short id, string value) => WriteAttribute(path, id, Encoding.UTF8.GetBytes(value ?? string.Empty));

    private void WriteAttribute(short[] path, short id, byte[] data)
    {
        // Nodes that the path shares with the open ones stay open; the others are closed first.
        int same = 0;
        while (same < _openNodes.Count && same < path.Length && _openNodes[same] == path[same])
            same++;
        CloseNodes(same);
        foreach (short node in path.Skip(same))
        {
            _writer.Write(NODE_START);
            _writer.Write(node);
            _openNodes.Add(node);
        }
        _writer.Write(data.Length + 2);
        _writer.Write(id);
        _writer.Write(data);
        if (!_buffering)
            Flush();
    }

    private void CloseNodes(int remaining)
    {
        while (_openNodes.Count > remaining)
        {
            _writer.Write(NODE_END);
            _openNodes.RemoveAt(_openNodes.Count - 1);
        }
    }

    private void Flush()
    {
        CloseNodes(0);
        _writer.Flush();
        TcpConnection.GetStream().Write(_buffer.GetBuffer(), 0, (int)_buffer.Length);
        _buffer.SetLength(0);
    }

    /// <summary>
    /// Reads on a pool thread until the connection breaks or closes, which raises SocketError.
    /// </summary>
    public void InitReadAsync(CancellationToken token)
    {
        var stream = TcpConnection.GetStream();
        Task.Run(() =>
        {
            var path = new List<short>();
            try
            {
                using var rdr = new BinaryReader(stream, Encoding.UTF8, true);
                while (!token.IsCancellationRequested)
                {
                    int len = rdr.ReadInt32();
                    if (len == NODE_END)
                    {
                        path.RemoveAt(path.Count - 1);
                        continue;
                    }
                    short id = rdr.ReadInt16();
                    if (len == NODE_START)
                    {
                        var e = new NodeEventArgs(path.ToArray(), id);
                        Raise(() => NodeOpened?.Invoke(this, e));
                        path.Add(id);
                    }
                    else
                    {
                        byte[] data = rdr.ReadBytes(len - 2);
                        if (data.Length != len - 2)
                            throw new EndOfStreamException();
                        var e = new AttributeEventArgs(path.ToArray(), id, data);
                        Raise(() => AttributeRead?.Invoke(this, e));
                    }
                }
            }
            catch (Exception ex)
            {
                Raise(() => SocketError?.Invoke(this, new ErrorEventArgs(ex)));
            }
        }, token);
    }

    private void Raise(Action action)
    {
        if (SyncContext is null)
            action();
        else
            SyncContext.Post(_ => action(), null);
    }
}
