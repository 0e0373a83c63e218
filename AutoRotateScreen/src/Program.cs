using System;
using System.Windows.Forms;

namespace AutoRotateScreen
{
    static class Program
    {
        /// <summary>
        /// "/AUTORUN" marks an automatic start at logon, which ends at once when Launch at Startup
        /// is off.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool bAutoRun = args.Length > 0 && string.Compare(args[0], "/AUTORUN", StringComparison.OrdinalIgnoreCase) == 0;
            if (bAutoRun && !Properties.Settings.Default.LaunchOnStartup)
                return;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new AutoRotate(bAutoRun));
        }
    }
}
