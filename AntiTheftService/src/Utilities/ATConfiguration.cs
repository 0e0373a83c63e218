using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// The service's configuration file. Each setting keeps its text in value and its type name
    /// in type; valueObject is the value boxed as that type.
    /// </summary>
    public class ATConfiguration
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ATConfiguration));

        private string mstrFileName;

        public AntiTheftConfigurationSettings AntiTheftConfiguration = new AntiTheftConfigurationSettings();

        /// <summary>
        /// A save may be writing the file while it is read, so a file that is locked or not yet
        /// whole is read again, for up to a second.
        /// </summary>
        public static ATConfiguration Load(string fileName)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        ATConfiguration config = (ATConfiguration)serializer.Deserialize(file);
                        config.mstrFileName = fileName;
                        return config;
                    }
                }
                catch (Exception ex)
                {
                    if (!(ex is IOException || ex is InvalidOperationException) || attempt == 50)
                        throw;
                    Thread.Sleep(20);
                }
            }
        }

        public object copy()
        {
            StringWriter text = new StringWriter();
            serializer.Serialize(text, this);
            ATConfiguration config = (ATConfiguration)serializer.Deserialize(new StringReader(text.ToString()));
            config.mstrFileName = mstrFileName;
            return config;
        }

        /// <summary>
        /// Writes the file this configuration was loaded from.
        /// </summary>
        public bool save()
        {
            using (FileStream file = new FileStream(mstrFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            {
                serializer.Serialize(file, this);
            }
            return true;
        }
    }

    public class AntiTheftConfigurationSettings
    {
        public SystemOptionSettings SystemOptionSettings = new SystemOptionSettings();
        public ShockDetectionSettings ShockDetectionSettings = new ShockDetectionSettings();
    }

    public class SystemOptionSettings
    {
        /// <summary>
        /// "DISARMED", "ARMED", "USERARMED" or "TRIGGERED".
        /// </summary>
        public ATSetting BootAlarmStatus;
        public ATSetting SystemEnabled;
        public ATSetting ConfigurationWaveFile;
        /// <summary>
        /// In DateTime ticks (100 ns).
        /// </summary>
        public ATSetting MotionsSpanTime;
        public ATSetting OnScreenSaverStartSetting;
        public ATSetting OnScreenLockSetting;
        public ATSetting OnLogoutSetting;
    }

    public class ShockDetectionSettings
    {
        public ATSetting HiSensitivity;
        public ATSetting LowSensitivity;
    }

    public class ATSetting
    {
        /// <summary>
        /// A .NET type name such as System.Boolean, System.Int32, System.Single or System.String.
        /// </summary>
        [XmlAttribute]
        public string type = "System.String";

        [XmlAttribute]
        public string value;

        [XmlIgnore]
        public object valueObject
        {
            get { return Convert.ChangeType(value, Type.GetType(type, true), CultureInfo.InvariantCulture); }
        }
    }
}
