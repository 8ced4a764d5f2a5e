using System.Windows.Forms;

namespace ZUSIBU
{
    internal static class ApplicationConfiguration
    {
        /// <summary>
        /// Call before any form is created; the text rendering default cannot be changed once a
        /// window exists.
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
#if NETCOREAPP
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
        }
    }
}
