using System;
using System.IO;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// The accelerometer's ids and wake setting, the configuration file's place and the rounding
    /// that the motion thresholds are written with.
    /// </summary>
    public static class Utils
    {
        // Intel accelerometer, as hex strings without a 0x prefix
        public const string AccelVendorId = "8086";
        public const string AccelProductId = "101b";

        /// <summary>
        /// Percent set on the accelerometer while armed; DisarmWake sets 0.
        /// </summary>
        public const int WakeInsensitivity = 10;

        /// <summary>
        /// ATConfiguration.xml in the service's own folder.
        /// </summary>
        public static string ATConfigurationFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(Utils).Assembly.Location), "ATConfiguration.xml"); }
        }

        public static ATConfiguration GetATConfigurationObject()
        {
            return ATConfiguration.Load(ATConfigurationFile);
        }

        /// <summary>
        /// Two decimals, e.g. 1.046 becomes 1.05.
        /// </summary>
        public static float Round(float value)
        {
            return (float)Math.Round(value, 2);
        }
    }
}
