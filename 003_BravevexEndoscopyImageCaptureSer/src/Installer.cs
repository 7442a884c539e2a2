/*
 * Registers the capture program as a Windows service when the .NET install tooling runs it. One
 * installer sets the process account and the other sets the service's names and start mode, and
 * both are added to Installers.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Bravevex.Endoscopy.ImageCaptureService
{
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private IContainer components;

        public Installer()
        {
            var processInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller();

            // LocalSystem needs no credentials, so Username and Password stay null.
            processInstaller.Account = ServiceAccount.LocalSystem;
            processInstaller.Username = null;
            processInstaller.Password = null;

            serviceInstaller.DisplayName = "EMS Image Capture Service";
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            // ServiceName is the key the service control manager uses for the service. Here it
            // equals the display name, and the service starts automatically at boot.
            serviceInstaller.ServiceName = "EMS Image Capture Service";

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }

        protected override void Dispose(bool disposing)
        {
            // components is only created by InitializeComponent, so the null check covers the case
            // where it was never built.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
