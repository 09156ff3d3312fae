using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace WiFi_TH
{
    static class Program
    {
        /// <summary>
        /// Runs outerwin. A second start posts WM_SHOWME to the running copy, which brings its
        /// window forward, and exits.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            if (isWindows)
            {
                NativeMethods.WM_SHOWME = NativeMethods.RegisterWindowMessage("WM_SHOWME");
            }
            bool createdNew;
            using (Mutex mutex = new Mutex(true, "WiFi_TH_single_instance", out createdNew))
            {
                if (!createdNew)
                {
                    if (isWindows)
                    {
                        NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
                    }
                    return;
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new outerwin());
            }
        }
    }

    /// <summary>
    /// WM_SHOWME stays -1, matching no message, until Program registers it on Windows; nothing
    /// here calls native code while the type loads.
    /// </summary>
    static class NativeMethods
    {
        public const int HWND_BROADCAST = 0xffff;
        public static int WM_SHOWME = -1;

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);
    }
}
