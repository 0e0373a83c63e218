// Stand-in for the managed wrapper of the Windows SENS logon notifications, which this machine
// lacks. Each line written into the named pipe (mkfifo) named by SENS_PIPE raises one event:
// "<EventName> <user>", e.g. "DisplayLock alice".
namespace ManagedSENS
{
    public delegate void SensLogonEventHandler(string userName);

    public static class SensLogon
    {
        public static event SensLogonEventHandler DisplayLock;
        public static event SensLogonEventHandler DisplayUnlock;
        public static event SensLogonEventHandler WindowsLogin;
        public static event SensLogonEventHandler WindowsLogout;
        public static event SensLogonEventHandler ScreenSaverStart;
        public static event SensLogonEventHandler ScreenSaverStop;

        static SensLogon()
        {
            NamedPipeLines.Start("SENS_PIPE", Raise);
        }

        private static void Raise(string line)
        {
            string[] words = line.Split(new char[] { ' ' }, 2);
            string user = words.Length > 1 ? words[1] : "";
            SensLogonEventHandler handler;
            switch (words[0])
            {
                case "DisplayLock": handler = DisplayLock; break;
                case "DisplayUnlock": handler = DisplayUnlock; break;
                case "WindowsLogin": handler = WindowsLogin; break;
                case "WindowsLogout": handler = WindowsLogout; break;
                case "ScreenSaverStart": handler = ScreenSaverStart; break;
                case "ScreenSaverStop": handler = ScreenSaverStop; break;
                default: return;
            }
            if (handler != null)
                handler(user);
        }
    }
}
