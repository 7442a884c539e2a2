/*
 * Checks the service end to end against the shared fixture process, each test opening its own
 * TestClient and reading what the service pushes back or writes to its log. Covered are the
 * startup log, the HTTP policy file, loopback preview streaming and its stop, still images and
 * their format for each client API version, JSON start options, unsupported devices, video-capture
 * support per device, Ping and ApiVersion. The policy test restarts the service with an
 * allowed-domains setting that stays in force for tests run after it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using System.Threading.Tasks;
using Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef;
using Xunit;

namespace ImageCaptureService.Tests
{
    [Collection("service")]
    public class ServiceTests
    {
        readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// Decodes the bytes with System.Drawing and returns the library's Jpeg or Png instance
        /// when the raw format matches, otherwise the raw format itself; data that is not an image
        /// makes FromStream throw.
        /// </summary>
        public static ImageFormat FormatOf(byte[] data)
        {
            using (var image = Image.FromStream(new MemoryStream(data)))
                return image.RawFormat.Equals(ImageFormat.Jpeg) ? ImageFormat.Jpeg : image.RawFormat.Equals(ImageFormat.Png) ? ImageFormat.Png : image.RawFormat;
        }

        [Fact]
        public void Startup_logs_the_machine_and_opens_both_hosts()
        {
            // Log holds only what the current process has written since its start.
            var log = _service.Log();
            Assert.Contains("EMS Image Capture Client Tools v5.4.3 (Installed 2026-01-02)", log);
            Assert.Contains("OS: Unix", log);
            Assert.Contains("Hostname: ", log);
            Assert.Contains("Listening on http://localhost:80", log);
            Assert.Contains("Listening on net.tcp://localhost:4509/ImageCapture", log);
        }

        [Fact]
        public async Task Policy_is_served_over_http()
        {
            using (var http = new HttpClient())
            {
                // The policy is fetched on the default HTTP port, which the startup log shows as
                // port 80.
                var response = await http.GetAsync("http://localhost/clientaccesspolicy.xml");
                Assert.Equal("application/xml", response.Content.Headers.ContentType.MediaType);
                Assert.Contains("<socket-resource port=\"4509\" protocol=\"tcp\" />", await response.Content.ReadAsStringAsync());

                // The two origins are separated by a space; each must appear as its own domain
                // element, and the wildcard domain must be gone.
                _service.Restart(("PolicyAllowedDomains", "https://ems.example.org http://theatre.example.org:8080"));
                var policy = await http.GetStringAsync("http://localhost/clientaccesspolicy.xml");
                Assert.Contains("<domain uri=\"https://ems.example.org\"/>", policy);
                Assert.Contains("<domain uri=\"http://theatre.example.org:8080\"/>", policy);
                Assert.DoesNotContain("<domain uri=\"*\"/>", policy);
            }
        }

        [Fact]
        public void Loopback_streams_timestamped_previews_until_stopped()
        {
            using (var client = new TestClient())
            {
                Assert.True(client.Proxy.Start(CaptureDeviceType.LoopBackTest));
                Assert.Equal(CommandType.ScopeConnectedMessage, client.Next(CommandType.ScopeConnectedMessage).Command);
                var preview = client.Next(CommandType.PreviewStreamImage);
                // RoundtripKind keeps a trailing UTC marker in the timestamp, so Kind is Utc only
                // if the service sends one; the capture time must also be within 5 s of now.
                var captured = DateTime.Parse(preview.Message, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                Assert.Equal(DateTimeKind.Utc, captured.Kind);
                Assert.InRange((DateTime.UtcNow - captured).TotalSeconds, 0, 5);
                Assert.Equal(ImageFormat.Jpeg, FormatOf(preview.ImageData));

                Assert.True(client.Proxy.Stop());
                // The first collect throws away frames already in flight after Stop; only the next
                // 500 ms must contain no preview.
                client.Collect(300);
                Assert.DoesNotContain(client.Collect(500), e => e.Command == CommandType.PreviewStreamImage);
            }
        }

        [Fact]
        public void Trigger_click_sends_a_jpeg_still_from_api_20_and_a_png_below()
        {
            using (var client = new TestClient())
            {
                // Client API 20 gets a JPEG still; the second start with 19, issued without a Stop
                // in between, gets a PNG.
                Assert.True(client.Proxy.StartWithClientVersion(CaptureDeviceType.LoopBackTest, 20));
                client.Proxy.TriggerClick();
                Assert.Equal(ImageFormat.Jpeg, FormatOf(client.Next(CommandType.SingleClick).ImageData));

                Assert.True(client.Proxy.StartWithClientVersion(CaptureDeviceType.LoopBackTest, 19));
                client.Proxy.TriggerClick();
                Assert.Equal(ImageFormat.Png, FormatOf(client.Next(CommandType.SingleClick).ImageData));
                client.Proxy.Stop();
            }
        }

        [Fact]
        public void Json_options_fall_back_to_loopback_honour_max_fps_and_fault_without_client_version()
        {
            using (var client = new TestClient())
            {
                var service = client.OpenServiceContract();
                Assert.True(service.StartWithJsonOptions("{\"deviceType\":\"NoSuchDevice\",\"clientApiVersion\":21,\"maxFramesPerSecond\":4}"));
                client.Next(CommandType.ScopeConnectedMessage);
                // At 4 frames per second, 2 s would give 8 previews; the range 5 to 10 allows for
                // timing, and the unknown device name must still have produced a loopback stream.
                var previews = client.Collect(2000).Count(e => e.Command == CommandType.PreviewStreamImage);
                Assert.InRange(previews, 5, 10);
                // Without clientApiVersion, the same operation must fail with a SOAP fault.
                Assert.Throws<FaultException>(() => service.StartWithJsonOptions("{\"deviceType\":\"LoopBackTest\"}"));
                client.Proxy.Stop();
            }
        }

        [Fact]
        public void Unsupported_device_type_reports_an_exception_message()
        {
            using (var client = new TestClient())
            {
                // Start returns false, and the reason arrives as a pushed ExceptionMessage event.
                Assert.False(client.Proxy.Start(CaptureDeviceType.ImagingSource));
                Assert.Contains("not yet supported", client.Next(CommandType.ExceptionMessage).Message);
            }
        }

        [Fact]
        public void Video_capture_is_supported_by_sensoray_and_xi100d_only()
        {
            using (var client = new TestClient())
            {
                Assert.False(client.Proxy.DoesDeviceSupportVideoCapture(CaptureDeviceType.LoopBackTest));
                Assert.True(client.Proxy.DoesDeviceSupportVideoCapture(CaptureDeviceType.Sensoray));
                Assert.True(client.Proxy.DoesDeviceSupportVideoCapture(CaptureDeviceType.XI100DUSB));
                Assert.False(client.Proxy.DoesDeviceSupportVideoCapture(CaptureDeviceType.NationalInstruments));
            }
        }

        [Fact]
        public void Ping_returns_utc_now_and_api_version_is_21()
        {
            using (var client = new TestClient())
            {
                // Ping's time is converted to UTC before comparing, and may differ from the test's
                // clock by up to 5 s either way.
                Assert.InRange((DateTime.UtcNow - client.Proxy.Ping().ToUniversalTime()).TotalSeconds, -5, 5);
                Assert.Equal(21, client.Proxy.ApiVersion());
            }
        }
    }
}
