/*
 * End-to-end tests of the capture service: one ServiceFixture runs it against simulated devices,
 * whose files the tests write, and a TestClient starts a device and reads the events it gets back
 * with Next or Collect. The Sensoray card needs its board folder and its capture device. The
 * XI100D needs the dongle folder with a flash configuration, or the configured device name. The
 * tests check preview and still formats and sizes, pedal stills, recordings and the frame
 * watchdog. One test drives DirectShowUsbDevice inside this process instead of through the
 * service.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Bravevex.Endoscopy.ImageCaptureService.Devices.DirectShowDevice;
using Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef;
using PellaBex;
using Xunit;
using Contract = Bravevex.Endoscopy.ImageCaptureService.Intrastructure;

namespace ImageCaptureService.Tests
{
    /// <summary>
    /// Every class in the "service" collection shares one fixture, and xUnit runs them one after
    /// another, never in parallel, so each test sees the whole service to itself.
    /// </summary>
    [Collection("service")]
    public class DeviceTests
    {
        const string SensorayCapture = "Sensoray 2253 Capture A";
        const string DongleCapture = "XI100DUSB-SDI Video";
        readonly ServiceFixture _service;

        public DeviceTests(ServiceFixture service)
        {
            _service = service;
            // xUnit builds a new instance of the class for each test, so this runs before every
            // test and keeps capture devices attached in earlier tests out of the next one.
            _service.DetachAll();
        }

        /// <summary>
        /// Decodes encoded image bytes only to read their pixel size; the image is disposed once
        /// the size is taken.
        /// </summary>
        static Size SizeOf(byte[] data)
        {
            using (var image = Image.FromStream(new MemoryStream(data)))
                return image.Size;
        }

        /// <summary>
        /// Presses the pedal until a still arrives: the trigger's polling thread may take a few
        /// seconds to start.
        /// </summary>
        byte[] PressPedalForStill(TestClient client, string gpioFile, string high)
        {
            // The exception filter catches a timeout only while press is below 10. Presses 0 to 9
            // each end in a one-second wait that is retried, and a timeout on press 10 fails the
            // test, so the loop gives up after about 11 × 1.2 s ≈ 13 s.
            for (var press = 0; ; press++)
            {
                // The input goes high for 200 ms and then back to "0", so each loop is a separate
                // press and release rather than one held input.
                _service.WriteDevice(gpioFile, high);
                Thread.Sleep(200);
                _service.WriteDevice(gpioFile, "0");
                try
                {
                    return client.Next(CommandType.SingleClick, 1000).ImageData;
                }
                catch (TimeoutException) when (press < 10)
                {
                }
            }
        }

        void AttachSensoray()
        {
            // The board's gpio file is written with the pedal released. The not-available test
            // shows the capture device alone is not enough without it.
            _service.WriteDevice("mid2253/gpio", "0");
            _service.AttachCapture(SensorayCapture, 720, 576);
        }

        void AttachDongle()
        {
            // The serial number and board versions are serialised into the simulated flash sector.
            // The xi100d folder must exist before the write, and that folder is also what lets the
            // simulated dongle be found.
            var config = new MagewellSDI.MagewellSDI_FlashConfigData { SerialNumber = 77, VideoBoardVersion = new Version(1, 1), DaughterBoardVersion = new Version(1, 0) };
            Directory.CreateDirectory(_service.Device("xi100d"));
            File.WriteAllBytes(_service.Device("xi100d/flash"), config.ToByteArray());
            _service.WriteDevice("xi100d/gpio", "0");
            // The capture device's name is the dongle's product string, and 1920x1080 matches the
            // signal the simulated dongle reports.
            _service.AttachCapture(DongleCapture, 1920, 1080);
        }

        [Fact]
        public void Sensoray_streams_720x576_previews_sets_the_osd_and_sends_stills_on_pedal_and_click()
        {
            // The overlay message has spaces on both sides, and the osd file is expected to hold
            // "Theatre 3", so the service trims the message before it is shown.
            _service.Restart(("VideoOverlayMessage", "  Theatre 3  "));
            AttachSensoray();
            using (var client = new TestClient())
            {
                // Started with client version 21, stills come back as JPEG. The second start below
                // gives version 19, and the click still then comes back as PNG.
                Assert.True(client.Proxy.StartWithClientVersion(CaptureDeviceType.Sensoray, 21));
                client.Next(CommandType.ScopeConnectedMessage);
                var preview = client.Next(CommandType.PreviewStreamImage).ImageData;
                // Previews from the 720x576 card keep the card's full size.
                Assert.Equal((ImageFormat.Jpeg, new Size(720, 576)), (ServiceTests.FormatOf(preview), SizeOf(preview)));
                Assert.Equal("Theatre 3", File.ReadAllText(_service.Device("mid2253/osd")));

                var still = PressPedalForStill(client, "mid2253/gpio", "1");
                Assert.Equal((ImageFormat.Jpeg, new Size(720, 576)), (ServiceTests.FormatOf(still), SizeOf(still)));

                // A second start comes while the device is still running, with no Stop in between.
                Assert.True(client.Proxy.StartWithClientVersion(CaptureDeviceType.Sensoray, 19));
                client.Proxy.TriggerClick();
                Assert.Equal(ImageFormat.Png, ServiceTests.FormatOf(client.Next(CommandType.SingleClick).ImageData));
                Assert.True(client.Proxy.Stop());
            }
        }

        [Fact]
        public void Sensoray_without_its_board_or_its_capture_device_is_not_available()
        {
            using (var client = new TestClient())
            {
                _service.AttachCapture(SensorayCapture, 720, 576);
                Assert.False(client.Proxy.Start(CaptureDeviceType.Sensoray));
                client.Next(CommandType.NoVideoDeviceAvailable);

                _service.DetachAll();
                _service.WriteDevice("mid2253/gpio", "0");
                Assert.False(client.Proxy.Start(CaptureDeviceType.Sensoray));
                client.Next(CommandType.NoVideoDeviceAvailable);
            }
        }

        [Fact]
        public void Xi100d_found_through_the_dongle_scales_previews_honours_max_fps_and_sends_pedal_stills()
        {
            AttachDongle();
            using (var client = new TestClient())
            {
                var service = client.OpenServiceContract();
                // At most 3 frames a second over the 3000 ms collected is about 9 previews. The
                // range of 6 to 11 allows for timing.
                Assert.True(service.StartWithJsonOptions("{\"deviceType\":\"XI100DUSB\",\"clientApiVersion\":21,\"maxFramesPerSecond\":3}"));
                client.Next(CommandType.ScopeConnectedMessage);
                var events = client.Collect(3000);
                var previews = events.Where(e => e.Command == CommandType.PreviewStreamImage).ToList();
                Assert.InRange(previews.Count, 6, 11);
                // 888x500 is the 1920x1080 input scaled to 500 high with its aspect kept: 1920 ×
                // 500 / 1080 ≈ 888.9, which comes out as 888.
                Assert.Equal(new Size(888, 500), SizeOf(previews[0].ImageData));

                var still = PressPedalForStill(client, "xi100d/gpio", "1");
                // Stills are not scaled like previews and keep the full input size.
                Assert.Equal((ImageFormat.Jpeg, new Size(1920, 1080)), (ServiceTests.FormatOf(still), SizeOf(still)));
                Assert.True(client.Proxy.Stop());
            }
        }

        [Fact]
        public void Xi100d_is_found_through_the_configured_device_name_and_is_not_available_without_one()
        {
            // No capture device of the configured name is attached yet, and the constructor
            // detached everything else, so the first start must fail.
            _service.Restart(("DirectShowVideoInputDeviceName", "Theatre Capture"));
            using (var client = new TestClient())
            {
                Assert.False(client.Proxy.Start(CaptureDeviceType.XI100DUSB));
                client.Next(CommandType.NoVideoDeviceAvailable);

                _service.AttachCapture("Theatre Capture", 640, 480);
                Assert.True(client.Proxy.Start(CaptureDeviceType.XI100DUSB));
                // The named capture device's own 640x480 size comes through unchanged.
                Assert.Equal(new Size(640, 480), SizeOf(client.Next(CommandType.PreviewStreamImage).ImageData));
                Assert.True(client.Proxy.Stop());
            }
        }

        [Fact]
        public void Xi100d_device_starts_again_after_stop_and_records_again_under_the_same_name()
        {
            AttachDongle();
            // The device runs in this test process, where the simulated dongle finds its folder
            // through STUB_DEVICES. The variable is cleared again at the end.
            Environment.SetEnvironmentVariable("STUB_DEVICES", _service.Devices);
            var device = new DirectShowUsbDevice();
            var previews = 0;
            device.OnEventRaised += (sender, e) =>
            {
                if (e.Command == Contract.CommandType.PreviewStreamImage)
                    Interlocked.Increment(ref previews);
            };
            device.Initialise(1, 21, null);
            var name = Guid.NewGuid().ToString("N");
            // Two runs record under one name. The first run's file is still on disk when the
            // second records, and only the second deletes it.
            for (var run = 0; run < 2; run++)
            {
                Interlocked.Exchange(ref previews, 0);
                Assert.True(device.Start());
                Assert.True(device.StartRecording(name));
                Thread.Sleep(1000);
                var file = device.StopRecording();
                Assert.Equal(name + ".mp4", Path.GetFileName(file));
                Assert.True(File.Exists(file));
                // The simulated capture delivers about 25 frames a second, so about a second of
                // recording should give a count well inside 2 to 40.
                Assert.InRange(previews, 2, 40);

                device.Stop();
                var stoppedAt = previews;
                Thread.Sleep(300);
                // An unchanged count 300 ms after Stop shows no preview events arrive once the
                // device is stopped.
                Assert.Equal(stoppedAt, previews);
                if (run == 1)
                    File.Delete(file);
            }
            Environment.SetEnvironmentVariable("STUB_DEVICES", null);
        }

        /// <summary>
        /// Records for 2 s and saves the bytes carried by the RecordingStopped event to a temporary
        /// file. ffprobe then reports the first video stream's codec, width, height and duration as
        /// one CSV line.
        /// </summary>
        string Record(TestClient client)
        {
            var name = client.Proxy.StartVideoCapture();
            Thread.Sleep(2000);
            client.Proxy.StopVideoCapture();
            var stopped = client.Next(CommandType.RecordingStopped);
            Assert.Equal(name + ".mp4", stopped.Message);
            var copy = Path.Combine(Path.GetTempPath(), stopped.Message);
            File.WriteAllBytes(copy, stopped.ImageData);
            var probe = Process.Start(new ProcessStartInfo("ffprobe", $"-v error -select_streams v:0 -show_entries stream=codec_name,width,height,duration -of csv=p=0 {copy}") { UseShellExecute = false, RedirectStandardOutput = true });
            var stream = probe.StandardOutput.ReadToEnd().Trim().Split(',');
            probe.WaitForExit();
            File.Delete(copy);
            Assert.Equal("mpeg4,720,576", string.Join(",", stream.Take(3)));
            // The invariant culture parses ffprobe's dot decimal point under any locale. A 2 s
            // recording must last between 1.4 and 2.4 s.
            Assert.InRange(double.Parse(stream[3], System.Globalization.CultureInfo.InvariantCulture), 1.4, 2.4);
            return stopped.Message;
        }

        [Fact]
        public void Recording_comes_back_as_mp4_and_is_kept_in_the_media_folder()
        {
            // A folder with a new GUID in its name keeps this run's media apart from earlier runs
            // and is deleted at the end.
            var media = Path.Combine(Path.GetTempPath(), "media-" + Guid.NewGuid().ToString("N"));
            _service.Restart(("StoredMediaFileDirectory", media));
            AttachSensoray();
            using (var client = new TestClient())
            {
                Assert.True(client.Proxy.Start(CaptureDeviceType.Sensoray));
                var file = Record(client);
                Assert.True(File.Exists(Path.Combine(media, file)));
                client.Proxy.Stop();
            }
            Directory.Delete(media, true);
        }

        [Fact]
        public void Recording_not_stored_locally_is_deleted_and_loopback_cannot_record()
        {
            _service.Restart(("StoreMediaLocally", "false"));
            AttachSensoray();
            using (var client = new TestClient())
            {
                Assert.True(client.Proxy.Start(CaptureDeviceType.Sensoray));
                var file = Record(client);
                // With local storage off, the recording is sent to the client and is not left in
                // the temporary media folder.
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "ems-temp-media", file)));

                // The loopback device is started while the Sensoray is still running. Recording is
                // then refused with a null name and an exception message.
                Assert.True(client.Proxy.Start(CaptureDeviceType.LoopBackTest));
                Assert.Null(client.Proxy.StartVideoCapture());
                Assert.Equal("Device does not support video recording", client.Next(CommandType.ExceptionMessage).Message);
                client.Proxy.Stop();
            }
        }

        [Fact]
        public void Watchdog_restarts_the_device_after_five_seconds_without_frames()
        {
            AttachDongle();
            using (var client = new TestClient())
            {
                Assert.True(client.Proxy.Start(CaptureDeviceType.XI100DUSB));
                client.Next(CommandType.PreviewStreamImage);
                // Emptying the capture folder stops the simulated capture's frames, as a lost
                // signal would. The bytes are kept so the same frames can be put back.
                var frames = Directory.GetFiles(_service.Device(Path.Combine("capture", DongleCapture)));
                var kept = frames.Select(File.ReadAllBytes).ToList();
                foreach (var frame in frames)
                    File.Delete(frame);

                // The watchdog acts after 5 s without frames, so 10 s is allowed for its log line.
                ServiceFixture.WaitUntil(() => _service.Log().Contains("Restarting XI100DUSB device due to no frames received within 5 seconds"), 10000);
                for (var i = 0; i < frames.Length; i++)
                    File.WriteAllBytes(frames[i], kept[i]);
                ServiceFixture.WaitUntil(() => _service.Log().Contains("Starting new instance"), 20000);
                // Events queued before the restart are cleared, so the preview awaited next comes
                // from the restarted device.
                client.Clear();
                client.Next(CommandType.PreviewStreamImage, 20000);
                Assert.True(client.Proxy.Stop());
            }
        }
    }
}
