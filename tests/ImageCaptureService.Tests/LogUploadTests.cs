using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ImageCaptureService.Tests
{
    [Collection("service")]
    public class LogUploadTests
    {
        readonly ServiceFixture _service;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own received-uploads
        /// folder.
        /// </summary>
        readonly string _received = Path.Combine(Path.GetTempPath(), "uploads-" + Guid.NewGuid().ToString("N"));
        readonly Guid _token = Guid.NewGuid();

        public LogUploadTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>Starts the endpoint stand-in on a free port and points the service's Live URL, id and token at it.</summary>
        LogUploadEndpoint.LogUploadEndpoint StartEndpoint(string endpointToken)
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped at once so
            // the endpoint can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var baseUrl = $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            var endpoint = new LogUploadEndpoint.LogUploadEndpoint(baseUrl, 42, endpointToken, _received);
            using (var client = new TestClient())
            {
                // The service is given the base URL without its trailing slash. The endpoint
                // listens on the base URL followed by the upload path.
                client.Proxy.SetWebEndpointBaseUrl(EMSInstanceName.Live, baseUrl.TrimEnd('/'));
                client.Proxy.SetLiveServiceInstanceIdAndToken(42, _token);
                client.Proxy.Ping();
            }
            return endpoint;
        }

        [Fact]
        public void Service_start_uploads_the_zipped_log_folder_with_its_machine_and_version()
        {
            using (StartEndpoint(_token.ToString()))
            {
                // Restarting the service is what sends the upload, since the upload happens when
                // the service starts.
                _service.Restart();
                // The endpoint numbers uploads from 1, so the first accepted upload is stored as
                // upload-1.
                ServiceFixture.WaitUntil(() => File.Exists(Path.Combine(_received, "upload-1.json")), 20000);
            }
            var fields = JObject.Parse(File.ReadAllText(Path.Combine(_received, "upload-1.json")));
            Assert.Equal(Environment.MachineName, (string)fields["MachineName"]);
            Assert.Equal("5.4.3", (string)fields["ClientVersion"]);
            using (var zip = ZipFile.OpenRead(Path.Combine(_received, "upload-1.zip")))
                Assert.Contains(zip.Entries, e => e.Name == "ImageCaptureService.log");
            Directory.Delete(_received, true);
        }

        [Fact]
        public void Unknown_instance_error_clears_the_stored_id_and_token()
        {
            using (StartEndpoint(Guid.NewGuid().ToString()))
            {
                _service.Restart();
                ServiceFixture.WaitUntil(() => _service.Log().Contains("Resetting on client side"), 20000);
            }
            using (var client = new TestClient())
                Assert.Equal(-1, client.Proxy.GetLiveServiceInstanceId());
            // A rejected upload stores nothing, so the folder stays empty.
            Assert.False(Directory.EnumerateFiles(_received).Any());
            Directory.Delete(_received, true);
        }
    }
}
