/*
 * Runs as a Windows service that logs machine diagnostics at startup and then hosts two WCF
 * endpoints: an HTTP policy service on port 80 and the image capture service over net.tcp on port
 * 4509. OnStart gathers version, OS, host, address, network interface and USB device details only
 * for the log, then calls StartHost. Only a failure to open the image host stops startup, after
 * one attempt to upload logs. Once hosting works, LogUploader's periodic timer starts and one more
 * upload is queued. OnStop stops the timer and closes the hosts.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Threading;
using Bravevex.Endoscopy.ImageCaptureService.Util;
using NLog;

namespace Bravevex.Endoscopy.ImageCaptureService.Intrastructure
{
    public class ImageCaptureService : System.ServiceProcess.ServiceBase
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Left null by StartHost when the policy host fails to open, which OnStop checks before
        /// closing it.
        /// </summary>
        private ServiceHost _policyHost;
        private ServiceHost _imageHost;

        /// <summary>
        /// Shared by OnStart and OnStop: its timer is started only after StartHost succeeds and is
        /// stopped first on shutdown.
        /// </summary>
        private readonly LogUploader _logUploader = new LogUploader();

        private IContainer components = null;

        public ImageCaptureService()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so this name replaces the one set there.
            this.ServiceName = "EMS Image Capture Service";
        }

        protected override void OnStart(string[] args)
        { 
            // Log version from INI file
            try
            {
                // A FileNotFoundException only costs the version line and is logged as a warning;
                // other exceptions are not caught here and end OnStart.
                var iniFile = new IniFile("ProductSetup.ini");
                _logger.Info("EMS Image Capture Client Tools v{0} (Installed {1})", iniFile.Read("Version", "ProductInfo"), iniFile.Read("InstallDate", "ProductInfo"));
            }
            catch (FileNotFoundException fe)
            {
                _logger.Warn("INI file not found: {0}", fe.FileName);
            }

            // Log OS version
            var osInfo = string.Format("{0} ({1})", Environment.OSVersion.VersionString, Environment.OSVersion.Platform);
            _logger.Info("OS: {0}", osInfo);

            // Log all local interface names and IPs
            var diagHelper = new DiagnosticsHelper();
            try
            {
                _logger.Info("Hostname: {0}", diagHelper.GetHostnameOrNetbiosName());
                // Sorted only so the log lists names and addresses in a stable order; a DNS
                // failure skips the rest of this block.
                foreach (var localMachineInfo in diagHelper.GetLocalInstanceNamesAndIps().OrderBy(o => o))
                {
                    _logger.Info("Local machine address: {0}", localMachineInfo);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Could not find machine addresses: {0}", e.Message);
            }

            try
            {
                // GetMacAddresses records at most one interface, the first one found up.
                foreach (var nic in diagHelper.GetMacAddresses().OrderBy(o => o))
                {
                    _logger.Info("Network interface: {0}", nic);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Could not find any network interfaces: {0}", e.Message);
            }

            // Log all device names that could be USB based
            foreach (var usbDevice in UsbDeviceHelper.GetUSBDevices().OrderBy(d => d.Name).Select(d => d.Name))
            {
                _logger.Info("USB device: {0}", usbDevice);
            }

            // A StartHost failure reaches the caller by rethrowing, so the service does not start;
            // the log upload in the catch runs first so the startup log still reaches the server.
            try
            {
                StartHost();
            }
            catch
            {
                // Best-effort attempt to flush the logs before we exit
                try
                {
                    _logUploader.UploadNow();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Unable to upload logs on startup failure");
                }

                // Bare throw keeps the original exception and its stack trace.
                throw;
            }

            // Upload again now we are successful for a total of two logs uploaded on startup.
            _logUploader.Start();
            // Queued on the thread pool so OnStart returns without waiting on the HTTP upload.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                _logUploader.UploadNow();
            });
        }

        protected override void OnStop()
        {
            _logUploader.Stop();
            if (_policyHost != null)
            {
                _policyHost.Close();
            }
            _imageHost.Close();
        }

        /// <summary>
        /// Builds both hosts before opening either; the policy host is optional, while the image
        /// host must open or the exception propagates.
        /// </summary>
        private void StartHost()
        {
            // Start policy server. Allows silverlight code to "call back"
            // to the client PC.
            _policyHost = new ServiceHost(typeof(PolicyService), new Uri("http://localhost:80"));
            // The empty relative address puts the policy endpoint at the base address root, and
            // WebHttpBehavior lets it answer plain HTTP requests.
            _policyHost.AddServiceEndpoint(typeof(ITcpPolicyRetriever), new WebHttpBinding(), "").Behaviors.Add(new WebHttpBehavior());

            // Start image capturing service.
            _imageHost = new ServiceHost(typeof(Service), new Uri("net.tcp://localhost:4509/ImageCapture"));
            // SecurityMode.None means clients connect over net.tcp without transport or message
            // security.
            _imageHost.AddServiceEndpoint(typeof(IImageCaptureService), new NetTcpBinding(SecurityMode.None), "");
            // The metadata behavior is added on every runtime; only the mex endpoint below depends
            // on it being Mono.
            _imageHost.Description.Behaviors.Add(new ServiceMetadataBehavior());
            // Mono opens one listener per endpoint address, so a mex endpoint on the same port fails there.
            if (Type.GetType("Mono.Runtime") == null)
                _imageHost.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexTcpBinding(), "mex");

            // If this fails, proceed anyway

            try
            {
                // Subscribed before Open so the handler sees the Opened event; on failure it is
                // removed and the host dropped, and startup carries on.
                _policyHost.Opened += ServiceHostOpened;
                _policyHost.Open();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Unable to start policy server");
                _policyHost.Opened -= ServiceHostOpened;
                _policyHost = null;
            }

            // If this fails, re-raise it. Otherwise the service will continue running
            // even if it cannot communicate. Also, try again to upload logs due to the
            // fatal event.
            try
            {
                // Same pattern as the policy host, except a failure here is rethrown to OnStart.
                _imageHost.Opened += ServiceHostOpened;
                _imageHost.Open();
            }
            catch (Exception e)
            {
                _logger.Fatal(e, "Unable to start image client server");
                _imageHost.Opened -= ServiceHostOpened;
                _imageHost = null;
                throw;
            }
        }

        /// <summary>
        /// Logs each base address once when a host opens, then unsubscribes itself so later Opened
        /// events on that host log nothing.
        /// </summary>
        private void ServiceHostOpened(object sender, EventArgs e)
        {
            var host = (ServiceHost)sender;
            host.Opened -= ServiceHostOpened;
            
            foreach (var uri in host.BaseAddresses)
            {
                _logger.Info("Listening on {0}", uri.OriginalString);
            }
        }

        /// <summary>
        /// Disposes the designer container, then lets ServiceBase release its own resources.
        /// </summary>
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
            components = new Container();
            this.ServiceName = "Bravevex EMS Image Capture";
        }
    }
}
