/*
 * Checks that the instance id, token and web URL set through the client are written to
 * PersistedConfig.json and are still there after a restart, and that a forced restart ends the
 * service process with exit code 99.
 */
using System;
using System.IO;
using Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef;
using Xunit;

namespace ImageCaptureService.Tests
{
    [Collection("service")]
    public class InstanceTests
    {
        readonly ServiceFixture _service;

        public InstanceTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void Instance_id_token_and_web_url_survive_a_restart()
        {
            // Deleting the persisted file means the service starts with no id, which it reports as
            // -1.
            File.Delete(Path.Combine(ServiceFixture.Folder, "PersistedConfig.json"));
            var token = Guid.NewGuid();
            using (var client = new TestClient())
            {
                Assert.Equal(-1, client.Proxy.GetLiveServiceInstanceId());
                client.Proxy.SetLiveServiceInstanceIdAndToken(42, token);
                client.Proxy.SetWebEndpointBaseUrl(EMSInstanceName.UAT, "http://uat.invalid/");
                client.Proxy.Ping();
            }

            _service.Restart();
            using (var client = new TestClient())
                Assert.Equal(42, client.Proxy.GetLiveServiceInstanceId());
            var stored = File.ReadAllText(Path.Combine(ServiceFixture.Folder, "PersistedConfig.json"));
            Assert.Contains(token.ToString(), stored);
            // The expected text includes the space after the colon, so this check depends on how
            // the stored JSON is formatted, not only on its values.
            Assert.Contains("\"WebEndpointUrl_UAT\": \"http://uat.invalid/\"", stored);
        }

        [Fact]
        public void Force_service_restart_ends_the_process_with_99()
        {
            using (var client = new TestClient())
                client.Proxy.ForceServiceRestart();
            // Stop is given only after the process has exited, and it returns the exit code. Start
            // brings the service back for the later tests in the collection.
            Assert.True(_service.Process.WaitForExit(10000));
            Assert.Equal(99, _service.Stop());
            _service.Start();
        }
    }
}
