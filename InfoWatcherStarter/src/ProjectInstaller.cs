/*
 * Found by installation tools through RunInstaller(true), it registers the service under the
 * LocalSystem account to start automatically at boot, under the same service name the service
 * itself sets.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;


namespace InfoWatcherStarter
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        private IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Servis za izvrsavanje zadatih plugin-ova";
            this.serviceInstaller1.DisplayName = "InfoWatcherStarter";
            this.serviceInstaller1.ServiceName = "InfoWatcherStarter";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            //  
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] 
			{             
                this.serviceProcessInstaller1, 
                this.serviceInstaller1
            });
        }
    }
}
