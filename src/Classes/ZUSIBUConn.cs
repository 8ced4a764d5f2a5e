/*
 * Specialises the simulator connection. It lists the cab values to request, routes socket events
 * to the main form, and writes SIFA and PZB inputs and timetable-load commands back. Each write is
 * wrapped in WritingBeginBuffering and WritingEndBuffering on the shared socket.
 */
using ZUSIBU.Common;

namespace ZUSIBU.Classes;
public class ZUSIBUConn : ZUSIConn
{
    /// <summary>
    /// Cab data ids of the simulator protocol; NodeOpened and AttributeRead receive the answers.
    /// </summary>
    protected override void AskForData() // all ZUSIBU specific OPERANDS are defined here
    {
        DoAskForData(ZUSIBUConstants.ZUGBEEINFLUSSUNG);
        DoAskForData(ZUSIBUConstants.KNOTE_SIFA);
        DoAskForData(ZUSIBUConstants.ZURUCKGELEGTERGESAMMTWEG);
        DoAskForData(ZUSIBUConstants.DRUCKHAUPTLUFTLEITUNG);
        DoAskForData(ZUSIBUConstants.MOTORDREHZHAL);
        DoAskForData(ZUSIBUConstants.MOTORDREHZHAL_STEUERWAGEN);
        DoAskForData(ZUSIBUConstants.STRECKENHÖCHSTGESCHWINDIGKEIT);
        DoAskForData(ZUSIBUConstants.GESCHWINDIGKEIT);
        DoAskForData(ZUSIBUConstants.KILOMETRIERUNG);
        DoAskForData(ZUSIBUConstants.UHRZEITSTUNDE);
        DoAskForData(ZUSIBUConstants.UHRZEITMINUTE);
        DoAskForData(ZUSIBUConstants.AFB_SOLLGESCHWINDIGKEIT);
        DoAskForData(ZUSIBUConstants.AFB_AN);
        DoAskForData(ZUSIBUConstants.ZUGKRAFTGESAMT);
        DoAskForData(ZUSIBUConstants.ZUGKRAFTSTEUERWAGENGESAMT);
        DoAskForData(ZUSIBUConstants.STATUS_ZUGVERBAND);
        DoAskForData(ZUSIBUConstants.STATUS_TUERE);
        DoAskForData(ZUSIBUConstants.ZUGKRAFTSOLLGESAMT);
        DoAskForData(ZUSIBUConstants.ZUGKRAFTSOLLGESAMT_STEUERWAGEN);
        DoAskForData(ZUSIBUConstants.FAHRSTUFE);
        DoAskForData(ZUSIBUConstants.FAHRSTUFE_STEUERWAGEN);
        DoAskForData(ZUSIBUConstants.Z_COORD);
        DoAskForData(ZUSIBUConstants.MAGNET_BREMSE);
    }

    protected override void SetHandlers()
    {
        // The global MainForm is cast to ZUSIBUForm, so this throws InvalidCastException if a form
        // of another type is set.
        ZUSIBUForm mainForm = (ZUSIBUForm)ZUSIBUGlobals.MainForm;
        zusiTcpSocket.NodeOpened += mainForm.NodeOpened;
        zusiTcpSocket.AttributeRead += mainForm.AttributeRead;
        zusiTcpSocket.SocketError += mainForm.SocketError;
    }

    public bool SetSIFA(bool bOn)
    {
        // The return value only repeats the argument and does not confirm that the write arrived.
        short val = bOn ? ZUSIBUConstants.SIFA_ON : ZUSIBUConstants.SIFA_OFF;

        zusiTcpSocket.WritingBeginBuffering();
        zusiTcpSocket.WriteWord([ZUSIBUConstants.FAHRPULT, ZUSIBUConstants.BEFEHL_INPUT, ZUSIBUConstants.SIFA_EINSTELLEN], 2, val);
        zusiTcpSocket.WritingEndBuffering();

        return bOn;
    }
    public void SetPZB(short val)
    {
        // Same write as SetSIFA but on the PZB_EINSTELLEN node; val is sent exactly as given.
        zusiTcpSocket.WritingBeginBuffering();
        zusiTcpSocket.WriteWord([ZUSIBUConstants.FAHRPULT, ZUSIBUConstants.BEFEHL_INPUT, ZUSIBUConstants.PZB_EINSTELLEN], 2, val);
        zusiTcpSocket.WritingEndBuffering();
    }

    public bool LoadFP(ZugDaten zd, string fahrplanPath)
    {
        if (zd is not null)
        {
            try
            {
                // An open connection is reused; Connect, using the global settings, is tried only
                // when Connected is false.
                if (Connected || Connect(ZUSIBUGlobals.ZUSIBUSettings))
                {
                    zusiTcpSocket.WritingBeginBuffering();
                    // Both strings go under the same path FAHRPULT, CONTROL, 3 and are sent as one
                    // buffered block: id 1 carries the timetable path and id 2 the train number.
                    zusiTcpSocket.WriteString([ZUSIBUConstants.FAHRPULT, ZUSIBUConstants.CONTROL, 3], 1, fahrplanPath);
                    zusiTcpSocket.WriteString([ZUSIBUConstants.FAHRPULT, ZUSIBUConstants.CONTROL, 3], 2, zd.ZugNummer);
                    zusiTcpSocket.WritingEndBuffering();
                    return true;
                }
                // The connection attempt failed: report the connection as down and fall through to
                // false.
                SayConnected(false);
            }
            catch (Exception ex)
            {
                // Exceptions go to the main form's handler and the method then returns false; a
                // null zd also returns false without any attempt.
                ZUSIBUGlobals.MainForm.HandleException(ex);
            }
        }
        return false;
    }
}
