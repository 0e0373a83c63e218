// Stand-in for WMI (System.Management), which Mono leaves unimplemented. Built as the assembly
// "Management" and referenced instead of the framework's. Only the members the programs call:
// the Win32_ComputerSystem "Model" (read from /sys/class/dmi/id/product_name, the machine's own
// model) and event queries, whose events are lines "<EventClass> <EventType>" written into the
// named pipe (mkfifo) named by WMI_PIPE, e.g. "Win32_PowerManagementEvent 4".
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, PropertyData> properties = new Dictionary<string, PropertyData>();

        internal ManagementBaseObject(string name, object value)
        {
            properties[name] = new PropertyData { Value = value };
        }

        public Dictionary<string, PropertyData> Properties
        {
            get { return properties; }
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName].Value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string name, object value)
            : base(name, value)
        {
        }
    }

    public class ManagementClass
    {
        private const string ProductNameFile = "/sys/class/dmi/id/product_name";
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObject[] GetInstances()
        {
            if (className != "Win32_ComputerSystem")
                return new ManagementObject[0];
            string model = File.Exists(ProductNameFile) ? File.ReadAllText(ProductNameFile).TrimEnd('\n') : "";
            return new ManagementObject[] { new ManagementObject("Model", model) };
        }
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string eventClassName)
        {
            EventClassName = eventClassName;
        }

        public string EventClassName { get; private set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Between Start and Stop, each pipe line of the query's event class raises EventArrived with
    /// its EventType as WMI's unsigned 16-bit integer.
    /// </summary>
    public class ManagementEventWatcher : IDisposable
    {
        private static readonly List<ManagementEventWatcher> started = new List<ManagementEventWatcher>();
        private static bool reading;
        private readonly WqlEventQuery query;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            this.query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            lock (started)
            {
                if (!started.Contains(this))
                    started.Add(this);
                if (!reading)
                {
                    reading = true;
                    NamedPipeLines.Start("WMI_PIPE", Deliver);
                }
            }
        }

        public void Stop()
        {
            lock (started)
                started.Remove(this);
        }

        public void Dispose()
        {
            Stop();
        }

        private static void Deliver(string line)
        {
            string[] words = line.Split(' ');
            List<ManagementEventWatcher> watchers;
            lock (started)
                watchers = started.FindAll(w => w.query.EventClassName == words[0]);
            foreach (ManagementEventWatcher watcher in watchers)
            {
                EventArrivedEventHandler handler = watcher.EventArrived;
                if (handler != null)
                    handler(watcher, new EventArrivedEventArgs(new ManagementBaseObject("EventType", ushort.Parse(words[1]))));
            }
        }
    }
}
