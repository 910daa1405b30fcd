/*
 * Registers the Windows service with the installer tooling: the constructor builds a process
 * installer that runs under the LocalSystem account and a service installer for the automatically
 * started DSAService, then adds both to Installers.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;


namespace DSAService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        #region Private Fields

        private IContainer components = null;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        #endregion

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();
            // serviceProcessInstaller
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // serviceInstaller
            this.serviceInstaller.ServiceName = "DSAService";
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
            Installers.AddRange(new Installer[] {
			this.serviceProcessInstaller, this.serviceInstaller});

        }
    }
}
