/*
 * Hosts the anti-theft logic as a Windows service. The constructor fetches the shared manager from
 * ATServiceManager.GetATServiceManager and gives it the event log. The service control callbacks
 * then drive that manager. Start runs Init and attaches event handling only when SystemEnabled is
 * true. Pause detaches, continue reattaches under the same check, and stop detaches and disposes
 * the manager. Every status change and error goes to the Application event log under the
 * configured service name. When the program is launched interactively, Main calls OnStart by
 * reflection and waits for console input before stopping, so the same code can run as a console
 * program.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Management;
using AntiTheft.Utilities;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Principal;
using System.Security.Permissions;

namespace AntiTheftService
{
    public class ATService : System.ServiceProcess.ServiceBase
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created in InitializeComponent and handed to the manager in the constructor, so it must
        /// exist before InitializeEventLogging runs.
        /// </summary>
        private System.Diagnostics.EventLog evtATService;

        // Anti-Theft Service Manager Object
        private ATServiceManager moATSvcMgr;

        /// <summary>
        /// Returns an HRESULT, zero on success, and fills pszResModule with up to cch characters
        /// and pidsRes with a resource id.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHGetLocalizedName(string pszPath, System.Text.StringBuilder pszResModule, int cch, out int pidsRes);

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The log source and ServiceName come from the same setting, so entries appear under the
        /// name the service runs as. CanPauseAndContinue must be true for OnPause and OnContinue to
        /// be called.
        /// </summary>
        private void InitializeComponent()
        {
            this.evtATService = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.evtATService)).BeginInit();
            // 
            // evtATService
            // 
            this.evtATService.Log = "Application";
            this.evtATService.Source = AntiTheftService.Properties.Settings.Default.ATServiceName;
            this.CanPauseAndContinue = true;
            this.ServiceName = AntiTheftService.Properties.Settings.Default.ATServiceName;
            ((System.ComponentModel.ISupportInitialize)(this.evtATService)).EndInit();
        }

        [ServiceControllerPermission(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        public ATService()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Comes after InitializeComponent because evtATService is only created there.
            moATSvcMgr = ATServiceManager.GetATServiceManager();
            moATSvcMgr.InitializeEventLogging(evtATService);

            evtATService.WriteEntry("The Anti-Theft Service CREATED", System.Diagnostics.EventLogEntryType.Information);
        }

        // Start the service.
        [ServiceControllerPermission(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        protected override void OnStart(string[] args)
        {
            // Specify what happens when a Start
            // command is sent to the service.
            base.OnStart(args);

            // Create/Init the Service Manager
            try
            {
                // If Init or the attach throws, the catch logs the exception and calls Stop, so
                // the service does not keep running with a half-initialized manager.
                moATSvcMgr.Init();

                // If we've pass the test of life attached & process events
                if (moATSvcMgr.SystemEnabled)
                    moATSvcMgr.SENSEventsAttach();

                evtATService.WriteEntry("The Anti-Theft Service STARTED.", System.Diagnostics.EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                evtATService.WriteEntry(ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                this.Stop();
            }
        }

        // Override OnStop method to insert shutdown processing
        [ServiceControllerPermission(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        protected override void OnStop()
        {
            // Specify what happens when a Stop
            // command is sent to the service.
            base.OnStop();

            // Cleanup
            try
            {
                // Detach runs before Dispose. If detach throws, Dispose is skipped, but STOPPED is
                // still logged because that write sits outside the try.
                moATSvcMgr.SENSEventsDetach();
                moATSvcMgr.Dispose();
            }
            catch (Exception ex)
            {
                evtATService.WriteEntry(ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }

            evtATService.WriteEntry("The Anti-Theft Service STOPPED.", System.Diagnostics.EventLogEntryType.Information);
        }

        [ServiceControllerPermission(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        protected override void OnPause()
        {
            // Unlike OnStart and OnStop there is no try/catch here, so an exception from
            // SENSEventsDetach leaves OnPause unhandled.
            base.OnPause();

            // Cleanup
            moATSvcMgr.SENSEventsDetach();

            evtATService.WriteEntry("The Anti-Theft Service PAUSED.", System.Diagnostics.EventLogEntryType.Information);
        }

        [ServiceControllerPermission(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        protected override void OnContinue()
        {
            // Uses the same SystemEnabled check as OnStart, so a system that was not enabled at
            // start is not attached on resume either.
            base.OnContinue();

            // If we've pass the test of life attached & process events
            if (moATSvcMgr.SystemEnabled)
                moATSvcMgr.SENSEventsAttach();

            evtATService.WriteEntry("The Anti-Theft Service CONTINUED.", System.Diagnostics.EventLogEntryType.Information);
        }

        [ServiceControllerPermission(SecurityAction.Assert, PermissionAccess = ServiceControllerPermissionAccess.Control)]
        protected override void OnCustomCommand(int command)
        {
            // Every custom command is logged first. Only 20046 is acted on, calling
            // OnResumeCheckAlarm with this as sender and null event args. Any other value logs an
            // error.
            evtATService.WriteEntry("The Anti-Theft Service Custom Command.", System.Diagnostics.EventLogEntryType.Information);

            // OnResume Check Alarm
            if ( command == 20046)
                moATSvcMgr.OnResumeCheckAlarm(this, null);
            else
                evtATService.WriteEntry("The Anti-Theft Service Custom command invalid!", System.Diagnostics.EventLogEntryType.Error);
        }

        /// <summary>
        /// An empty name counts as satisfied without querying the service controller. Otherwise the
        /// result is true only when the named service reports Running, so Stopped or pending states
        /// all give false.
        /// </summary>
        private bool CheckServiceDependency(string service_name)
        {
            if (service_name == "")
                return true;

            bool b_status = false;
            ServiceController sc = new ServiceController(service_name);

            if (sc.Status == ServiceControllerStatus.Running)
                b_status = true;

            return b_status;
        }

        private string GetLocalizedName(string theName)
        {
            int nRes = 0;

            // The capacity of 256 matches the cch passed to the call. On a non-zero result the
            // buffer is cleared, so the caller gets an empty string instead of partial content.
            System.Text.StringBuilder buff = new System.Text.StringBuilder(256);

            if (SHGetLocalizedName(theName, buff, 256, out nRes) != 0)
            {
                evtATService.WriteEntry("Anti-Theft Service - WARNING: Failed to get the localized name from the OS: " + theName + "Error: " + Marshal.GetLastWin32Error().ToString(), System.Diagnostics.EventLogEntryType.Warning);
                buff.Length = 0;
            }
            return buff.ToString();
        }

        // The main entry point for the process
        static void Main(string[] args)
        {
            // Allow Debugging this code under Visual Studio as Console Application
            System.ServiceProcess.ServiceBase[] ServicesToRun;

            // The instance is built before the mode check, so the CREATED entry is written both as
            // a service and in console mode.
            ServicesToRun = new System.ServiceProcess.ServiceBase[] { new ATService() };

            // When run interactively, run as console app for debugging; press enter to exit.
            if (Environment.UserInteractive)
            {
                // OnStart is protected, so it is looked up on ServiceBase with NonPublic and
                // Instance flags. Invoking it dispatches virtually to ATService's override.
                Type t = typeof(ServiceBase);
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                MethodInfo method = t.GetMethod("OnStart", flags);
                foreach (ServiceBase sb in ServicesToRun)
                    method.Invoke(sb, new object[] { args });
                // Main loop / should be same as Service
                Console.WriteLine("AntiTheft Service runs as Console Application\nPress any key to exit ");

                // Console.Read blocks until the input line is submitted with Enter.
                Console.Read();
                Console.WriteLine("AntiTheft Service is exiting...");

                // Stop runs the OnStop cleanup for each service. The following sleep gives that
                // cleanup time to finish before the process returns from Main.
                foreach (ServiceBase sb in ServicesToRun)
                    sb.Stop();
                Thread.Sleep(3000);

                Console.WriteLine("AntiTheft Service exited.");

            }
            else { ServiceBase.Run(ServicesToRun); }
        }
    }
}
