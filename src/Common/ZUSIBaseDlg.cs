/*
 * Base form for the app's windows. It exposes the global settings and the hooks ZUSIConn calls:
 * ShowMsg for status text and AfterConnSuccess after a connect, both empty here. HandleException
 * reports errors through ShowMsg, preferring the inner exception's message.
 */
namespace ZUSIBU.Common
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Durations in ms for ShowMsg's nDuration beyond the default.
    /// </summary>
    public static class ShowMsgDuration
    {
        public const int VeryLong = 60000;
        /// <summary>
        /// Stays until the next message.
        /// </summary>
        public const int UntilTheEnd = System.Threading.Timeout.Infinite;
    }

    public class ZUSIBaseDlg : Form
    {
        public ZUSIBUSettings Settings => ZUSIBUGlobals.ZUSIBUSettings;

        public virtual void ShowMsg(string szMsg, int nDuration = 10000)
        {

        }

        public virtual void AfterConnSuccess()
        {

        }


        /// <summary>
        /// Runs method on ctrl's thread and swallows any exception from Invoke or from method. It
        /// does nothing for a null control and returns null.
        /// </summary>
        protected object DoInvoke(Control ctrl, Action method)
        {
            if (ctrl != null)
            {
                try
                {
                    ctrl.Invoke(method);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        public void HandleException(Exception ex)
        {
            ShowMsg(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
