using System.IO;

namespace AntiTheft.Utilities
{
    /// <summary>
    /// Watches the service's configuration file; the caller subscribes and enables the events.
    /// </summary>
    public class ConfigurationWatcher : FileSystemWatcher
    {
        public ConfigurationWatcher()
            : base(System.IO.Path.GetDirectoryName(Utils.ATConfigurationFile), System.IO.Path.GetFileName(Utils.ATConfigurationFile))
        {
        }
    }
}
