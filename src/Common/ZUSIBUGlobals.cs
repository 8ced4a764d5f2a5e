/*
 * Process-wide state: the main form, the loaded settings and the server connection, set once by
 * Init before other code reads them. ZUSIBUSettings holds the user settings that SettingsIO
 * serialises; its public fields are the stored values, and their initialisers are the defaults. A
 * shared mouse-wheel handler steps NumericUpDown controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZUSIBU.Common
{
    public static class ZUSIBUGlobals
    {
        public static ZUSIBaseDlg MainForm;
        public static ZUSIBUSettings ZUSIBUSettings;
        public static ZUSIConn ZUSIConn;

        /// <summary>
        /// Settings are read before the form is placed and before the connection object, created
        /// from connType, connects using them. ZUSIConn's messages also read MainForm and
        /// ZUSIBUSettings. Returns whether Connect succeeded.
        /// </summary>
        public static bool Init(ZUSIBaseDlg mainWnd, Type connType)
        {
            MainForm = mainWnd;
            ZUSIBUSettings = SettingsIO.ReadData<ZUSIBUSettings>();
            MainForm.Location = ZUSIBUSettings.Location;
            ZUSIConn = (ZUSIConn)Activator.CreateInstance(connType);
            return ZUSIConn.Connect(ZUSIBUSettings);
        }

        public static void ScrollHandlerFunction(object sender, MouseEventArgs e)
        {
            var handledArgs = e as HandledMouseEventArgs;
            bool scrollUp = e.Delta > 0;
            var numCtrl = (NumericUpDown)sender;
            // Steps only when a full Increment fits within Minimum and Maximum; for example, Value
            // 9, Maximum 10 and Increment 2 does nothing. Handled is set only when a step is made.
            if ((scrollUp && numCtrl.Maximum - numCtrl.Value >= numCtrl.Increment) || (!scrollUp && numCtrl.Value - numCtrl.Increment >= numCtrl.Minimum))
            {
                handledArgs.Handled = true;
                numCtrl.Value += scrollUp ? numCtrl.Increment : -numCtrl.Increment;
            }
        }
    }

    public class ZUSIBUSettings
    {
        public string ZUSIIPAddress = "127.0.0.1";
        public int ZUSIPort = 1436;
        public Point Location = Point.Empty;
        public double Opacity = 0.45;
        public EntfernungBehavior EntfBehav = EntfernungBehavior.CountDownAll;
        public bool SIFAWarnung = true;
        public bool SIFA = true;
        public bool ZeitabweichungZeigen = true;
        public int[] IgnoreRoutes = Array.Empty<int>();
        public int[] IgnoreBaureihen = Array.Empty<int>();
        public string ZusiDataFolder = string.Empty;
        public uint ResizeMsgCount = 0;
        public FahrtSucheForm.FahrtSuchData FahrtSuchData;

        /// <summary>
        /// Shallow copy, so the IgnoreRoutes and IgnoreBaureihen arrays are shared with the
        /// original.
        /// </summary>
        public ZUSIBUSettings Clone() => (ZUSIBUSettings)MemberwiseClone();
    }
}
