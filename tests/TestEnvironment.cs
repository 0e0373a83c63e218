using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// The stand-ins' inputs for this test run: the SENS and WMI pipes, the accelerometer's device
    /// file and the event log folder. Set before any stand-in or event log is first used.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "tablet-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string DeviceFile = Path.Combine(Folder, "accel.txt");
        public static readonly string DisplayFile = Path.Combine(Folder, "display.txt");
        private static readonly string LogFolder = Path.Combine(Folder, "log", "Application");

        static TestEnvironment()
        {
            Directory.CreateDirectory(Folder);
            foreach (string pipe in new[] { "SENS_PIPE", "WMI_PIPE" })
            {
                string path = Path.Combine(Folder, pipe.ToLowerInvariant());
                Process.Start("mkfifo", path).WaitForExit();
                Environment.SetEnvironmentVariable(pipe, path);
            }
            Environment.SetEnvironmentVariable("HID_ACCEL_FILE", DeviceFile);
            Environment.SetEnvironmentVariable("USER32_DISPLAY_FILE", DisplayFile);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Folder, "log"));
        }

        public static void Ensure()
        {
        }

        /// <summary>Writes one line into the pipe named by the variable.</summary>
        public static void Send(string pipe, string line)
        {
            using (StreamWriter writer = new StreamWriter(new FileStream(Environment.GetEnvironmentVariable(pipe), FileMode.Open, FileAccess.Write, FileShare.ReadWrite)))
                writer.Write(line + "\n");
        }

        public static void Device(float x, float y, float z, bool calibrated = true)
        {
            WriteShared(DeviceFile, string.Format(CultureInfo.InvariantCulture, "8086 101b {0} 10 {1} {2} {3}", calibrated ? 1 : 0, x, y, z));
        }

        /// <summary>Writes a file that a program of this process may be reading at the time.</summary>
        public static void WriteShared(string path, string text)
        {
            using (StreamWriter writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)))
                writer.Write(text);
        }

        private static int logMark;

        /// <summary>Entries are files numbered 1, 2, ...; later calls of Logged skip those so far.</summary>
        public static void ClearLog()
        {
            logMark = Entries().Select(f => Number(f)).DefaultIfEmpty(0).Max();
        }

        /// <summary>All event log entries written since ClearLog, oldest first.</summary>
        public static string Logged()
        {
            return string.Join("\n", Entries().Where(f => Number(f) > logMark).OrderBy(Number).Select(f => File.ReadAllText(f)));
        }

        private static string[] Entries()
        {
            return Directory.Exists(LogFolder) ? Directory.GetFiles(LogFolder, "*.log") : new string[0];
        }

        private static int Number(string entry)
        {
            return int.Parse(Path.GetFileNameWithoutExtension(entry));
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
