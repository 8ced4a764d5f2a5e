/*
 * Holds the TCP link to the ZUSI server at the configured address and performs the opening
 * exchange. Connect closes any old link and waits up to one second for a new connection. It then
 * sends HELLO fields 1 to 4 in one buffered block, lets subclasses attach handlers through
 * SetHandlers, and sends their AskForData requests in a second buffered block. Finally it starts
 * asynchronous reading on the current synchronisation context. Connection status goes to the main
 * form through SayConnected.
 */
using System.Windows.Forms;
using ZUSIBU.Classes;
using ZUSIBU.Classes.ZUSITCPSocket;

namespace ZUSIBU.Common
{
    using System;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading;

    public class ZUSIConn
    {
        protected TcpClient tcpClient;
        protected ZusiTcpSocket zusiTcpSocket;
        /// <summary>
        /// Checks Client before Connected, so a missing or released socket reads as disconnected.
        /// </summary>
        public bool Connected => tcpClient?.Client != null && tcpClient.Connected;

        /// <summary>
        /// Sends dataID as attribute 1 under the FAHRPULT, NEEDED_DATA, DATA_FTD id array.
        /// Subclasses call this from AskForData inside the buffered block.
        /// </summary>
        protected void DoAskForData(short dataID)
        {
            zusiTcpSocket.WriteWord(new short[] { ZUSIBUConstants.FAHRPULT, ZUSIBUConstants.NEEDED_DATA, ZUSIBUConstants.DATA_FTD }, 1, dataID);
        }

        protected virtual void AskForData()
        {
        }

        protected void SayConnected(bool bSuccess)
        {
            var szMsg = $"{(bSuccess ? "C" : "Not c")}onnected to {ZUSIBUGlobals.ZUSIBUSettings.ZUSIIPAddress}:{ZUSIBUGlobals.ZUSIBUSettings.ZUSIPort}";
            ZUSIBUGlobals.MainForm.ShowMsg(szMsg);
        }

        protected virtual void SetHandlers()
        {

        }


        /// <summary>
        /// Returns Connected as it stands at the end, so an exception raised after the socket is up
        /// still returns true. Errors are reported through the main form.
        /// </summary>
        public bool Connect(ZUSIBUSettings sett)
        {
            try
            {
                Close();
                tcpClient = new TcpClient();
                zusiTcpSocket = new ZusiTcpSocket()
                {
                    TcpConnection = tcpClient
                };

                // On timeout, Wait(1000) returns without throwing and Connected stays false. A
                // failed connect throws an AggregateException, and HandleException shows its inner
                // message.
                tcpClient.ConnectAsync(sett.ZUSIIPAddress, sett.ZUSIPort).Wait(1000);

                if (Connected)
                {
                    ZUSIBUGlobals.MainForm.AfterConnSuccess();
                    zusiTcpSocket.WritingBeginBuffering();

                    zusiTcpSocket.WriteWord(new short[] { 1, ZUSIBUConstants.HELLO }, 1, 2);
                    zusiTcpSocket.WriteWord(new short[] { 1, ZUSIBUConstants.HELLO }, 2, ZUSIBUConstants.FAHRPULT);
                    zusiTcpSocket.WriteString(new short[] { 1, ZUSIBUConstants.HELLO }, 3, Assembly.GetEntryAssembly().GetName().Name);
                    zusiTcpSocket.WriteString(new short[] { 1, ZUSIBUConstants.HELLO }, 4, Assembly.GetEntryAssembly().GetName().Version.ToString());

                    zusiTcpSocket.WritingEndBuffering();

                    // SetHandlers runs between the hello block and the data-request block.
                    SetHandlers();

                    zusiTcpSocket.WritingBeginBuffering();

                    AskForData();

                    zusiTcpSocket.WritingEndBuffering();

                    // The context is taken from the thread calling Connect, before reading starts.
                    zusiTcpSocket.SyncContext = SynchronizationContext.Current;
                    zusiTcpSocket.InitReadAsync(default(CancellationToken));
                }

                SayConnected(Connected);
            }
            catch (Exception ex)
            {
                ZUSIBUGlobals.MainForm.HandleException(ex);
            }
            return Connected;
        }

        /// <summary>
        /// Reports the disconnect only when a live link is closed. Returns true when no live link
        /// remains.
        /// </summary>
        public bool Close()
        {
            if (Connected)
            {
                tcpClient.Close();
                SayConnected(false);
            }
            else
            {
                // A client whose connect failed or timed out, so a late connect leaves no socket.
                tcpClient?.Close();
            }
            return !Connected;
        }
    }
}
