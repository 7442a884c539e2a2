/*
 * Entry point for the capture host. It logs unhandled exceptions and limits HTTPS certificate
 * acceptance to chains without policy errors. It then runs the image capture service under the
 * service control manager or, from an interactive session, as a console process that starts the
 * service directly and stops it when Return is pressed.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using Bravevex.Endoscopy.ImageCaptureService.Intrastructure;
using NLog;

namespace Bravevex.Endoscopy.ImageCaptureService
{
    static class Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        static void Main(string[] args)
        {
            Thread.GetDomain().UnhandledException += UnhandledHandler;

            // Applies to every ServicePointManager-based HTTPS call in the process: a server
            // certificate is accepted only when validation reported no policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            var servicesToRun = new ServiceBase[] { new Intrastructure.ImageCaptureService() };
            if (Environment.UserInteractive)
            {
                // OnStart is protected on ServiceBase, so it is found through reflection to start
                // the service without the service control manager. The command-line args become
                // the start arguments.
                var onStart = typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);

                //Invoke the start method for each service
                foreach (var service in servicesToRun)
                    onStart.Invoke(service, new object[] { args });

                Console.WriteLine("Press Return to exit");
                Console.ReadLine();

                //Now stop all services
                foreach (var service in servicesToRun)
                    service.Stop();
            }
            else
            {
                ServiceBase.Run(servicesToRun);
            }
        }

        private static void UnhandledHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be something other than an Exception, in which case the cast
            // passes null to the logger.
            Logger.Error(e.ExceptionObject as Exception, "Unhandled exception");
        }
    }
}
