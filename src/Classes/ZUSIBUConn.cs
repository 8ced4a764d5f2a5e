using System.IO;
using ZUSIBU.Common;

namespace ZUSIBU.Classes;
public class ZUSIBUConn : ZUSIConn
{
    /// <summary>
    /// Operand numbers of the simulator protocol; NodeOpened and AttributeRead receive the answers.
    /// </summary>
    protected override void AskForData() // all ZUSIBU specific OPERANDS are defined here
    {
        // Clock
        DoAskForData(101);
        DoAskForData(100);

        // Speed
        DoAskForData(25);
        DoAskForData(2);

        // HLL
        DoAskForData(15);
        DoAskForData(130);
        DoAskForData(77);

        // Pzb
        DoAskForData(1);
        DoAskForData(97);
        DoAskForData(16);
        DoAskForData(17);
        DoAskForData(23);
        DoAskForData(54);

        DoAskForData(9);
        DoAskForData(124);
        DoAskForData(142);
        DoAskForData(102);

        // Sifa
        DoAskForData(11);
        DoAskForData(126);

        // Fahrstufe
        DoAskForData(21);

        // AFB
        DoAskForData(133);
        DoAskForData(49);

        //Leistungstab
        DoAskForData(29);
    }

    protected override void SetHandlers()
    {
        // MainForm must already be a ZUSIBUForm, or the cast throws.
        ZUSIBUForm mainForm = (ZUSIBUForm)ZUSIBUGlobals.MainForm;
        zusiTcpSocket.NodeOpened += new EventHandler<ZUSITCPSocket.NodeEventArgs>(mainForm.NodeOpened);
        zusiTcpSocket.AttributeRead += new EventHandler<ZUSITCPSocket.AttributeEventArgs>(mainForm.AttributeRead);
        zusiTcpSocket.SocketError += new ErrorEventHandler(mainForm.SocketError);
    }

    public bool SetSIFA(bool bOn)
    {
        // Sends 2 for on and 1 for off; the return value only repeats the argument and does not
        // confirm that the write arrived.
        short val = bOn ? (short)0x02 : (short)0x01;

        zusiTcpSocket.WritingBeginBuffering();
        zusiTcpSocket.WriteWord([0x0002, 0x010A, 0x0004], 2, val);
        zusiTcpSocket.WritingEndBuffering();

        return bOn;
    }
    public void SetPZB(short val)
    {
        zusiTcpSocket.WritingBeginBuffering();
        zusiTcpSocket.WriteWord([0x0002, 0x010A, 0x0002], 2, val);
        zusiTcpSocket.WritingEndBuffering();
    }

    /// <summary>
    /// Connects first if needed; returns false for null data, a failed connection or an exception,
    /// which is passed to HandleException.
    /// </summary>
    public bool LoadFP(ZugDaten zd, string fahrplanPath)
    {
        if (zd is not null)
        {
            try
            {
                if (Connected || Connect(ZUSIBUGlobals.ZUSIBUSettings))
                {
                    zusiTcpSocket.WritingBeginBuffering();
                    // Both strings go into the same node as attributes 1 and 2, inside one
                    // buffered write.
                    zusiTcpSocket.WriteString([0x0002, 0x010B, 0x0003], 1, fahrplanPath);
                    zusiTcpSocket.WriteString([0x0002, 0x010B, 0x0003], 2, zd.ZugNummer);
                    zusiTcpSocket.WritingEndBuffering();
                    return true;
                }
                SayConnected(false);
            }
            catch (Exception ex)
            {
                ZUSIBUGlobals.MainForm.HandleException(ex);
            }
        }
        return false;
    }
}
