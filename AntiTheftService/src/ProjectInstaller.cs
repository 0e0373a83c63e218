/*
 * Registers the executable as an automatically started service running under LocalSystem. Before
 * uninstalling, it asks the shared manager to stop the service.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Collections;

namespace AntiTheftService
{
    /// <summary>
    /// Lets installation tools discover this installer class through reflection.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components = null;

        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller svcInstAT;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The installed name is a literal here, while ATService takes its ServiceName from
        /// settings, so the two are set separately.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.svcInstAT = new ServiceInstaller();

            // serviceProcessInstaller1
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;

            // svcInstAT
            this.svcInstAT.Description = "Provides theft detection and deterrence services.";
            this.svcInstAT.DisplayName = "AlwaysAware Anti-Theft Service";
            this.svcInstAT.ServiceName = "AlwaysAware Anti-Theft Service";
            this.svcInstAT.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.svcInstAT });
        }

        public ProjectInstaller()
        {
           InitializeComponent();
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            // The stop request runs before the base uninstall removes the service registration.
            ATServiceManager.GetATServiceManager().StopService();
            base.OnBeforeUninstall(savedState);
        }
    }
}
