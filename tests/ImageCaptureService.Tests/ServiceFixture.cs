/*
 * Runs the capture service as a separate mono-service process for a test collection and gives
 * tests a client that talks to it. ServiceFixture rewrites the service's config from the text read
 * at construction. It starts the process with STUB_DEVICES pointing at a per-fixture temp folder
 * and waits until the log shows the net.tcp listener. Stop, Restart and Dispose end the process
 * with SIGTERM and wait for port 4509 to close, so the next Start's port check can pass.
 * TestClient opens duplex channels to that port and puts every pushed event, from the generated
 * proxy or the contract channel, into one concurrent queue that tests drain with Next, Collect or
 * Clear.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef;
using Xunit;
using Contract = Bravevex.Endoscopy.ImageCaptureService.Intrastructure;

namespace ImageCaptureService.Tests
{
    /// <summary>
    /// Ties ServiceFixture to the "service" collection, so xUnit creates one fixture, and so one
    /// service process, for every test class marked with that collection, and does not run those
    /// classes in parallel.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// The capture service running under mono-service from the test's output folder, with its
    /// STUB_DEVICES folder; restarted with other appSettings where a test needs them.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string LogFile = Path.Combine(Folder, "logs", "ImageCaptureService.log");
        /// <summary>
        /// A new folder for each fixture, handed to the service as STUB_DEVICES; Dispose deletes it
        /// with everything in it.
        /// </summary>
        public readonly string Devices = Path.Combine(Path.GetTempPath(), "service-devices-" + Guid.NewGuid().ToString("N"));
        static readonly string ConfigFile = Path.Combine(Folder, "ImageCaptureService.exe.config");
        /// <summary>
        /// Field initialisers run before the constructor body, so this holds the config as it was
        /// before any Start rewrote it. Every Start edits a fresh copy, a Restart with no settings
        /// therefore undoes earlier overrides, and Dispose writes it back.
        /// </summary>
        readonly string _originalConfig = File.ReadAllText(ConfigFile);
        /// <summary>
        /// A unique lock-file path, so the -l option never shares a lock with another fixture or an
        /// earlier test run.
        /// </summary>
        readonly string _lockFile = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N") + ".lock");
        /// <summary>
        /// Byte length of the log when the current process was started; Log reads only from here
        /// on.
        /// </summary>
        long _logStart;

        public Process Process { get; private set; }

        public ServiceFixture()
        {
            Directory.CreateDirectory(Devices);
            File.Delete(Path.Combine(Folder, "PersistedConfig.json"));
            // Log text the startup test expects comes from the Version and InstallDate written
            // here.
            File.WriteAllText(Path.Combine(Folder, "ProductSetup.ini"), "[ProductInfo]\r\nVersion=5.4.3\r\nInstallDate=2026-01-02\r\n");
            Start();
        }

        /// <summary>Starts the service with SensorayStopSleepSeconds 0 and the given appSettings.</summary>
        public void Start(params (string key, string value)[] settings)
        {
            var config = XDocument.Parse(_originalConfig);
            // The stop-sleep key is put first, so a caller who passes the same key wins: its
            // SetAttributeValue runs later. Single throws unless exactly one add element has the
            // key, so only keys already present in the config can be set.
            foreach (var (key, value) in settings.Prepend(("SensorayStopSleepSeconds", "0")))
                config.Descendants("add").Single(a => (string)a.Attribute("key") == key).SetAttributeValue("value", value);
            config.Save(ConfigFile);

            // Fails at once if a listener still holds the port; otherwise the new process could
            // not bind it and the test would only see the 30 s wait below time out.
            Assert.False(PortOpen(4509), "port 4509 is already in use");
            File.Delete(_lockFile);
            _logStart = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            // --no-daemon keeps mono-service in the foreground, so Process is the service itself
            // and Stop can signal its Id and wait for its exit.
            var start = new ProcessStartInfo("mono-service", $"--no-daemon -l:{_lockFile} ImageCaptureService.exe") { WorkingDirectory = Folder, UseShellExecute = false };
            start.EnvironmentVariables["STUB_DEVICES"] = Devices;
            // MONO_IOMAP=all makes Mono match file paths without regard to case or backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process = Process.Start(start);
            // Only log text written after _logStart counts, so a listener line from an earlier run
            // cannot satisfy the wait.
            WaitUntil(() => Log().Contains("Listening on net.tcp://localhost:4509/ImageCapture"), 30000);
        }

        /// <summary>Stops the service with SIGTERM and returns its exit code.</summary>
        public int Stop()
        {
            // Signals only a process that is still running; one that has already exited goes
            // straight to the wait and exit code.
            if (!Process.HasExited)
                Process.Start("kill", $"-TERM {Process.Id}").WaitForExit();
            Assert.True(Process.WaitForExit(30000), "service did not stop");
            // Waits for the port to close as well, because Start asserts that it is closed.
            WaitUntil(() => !PortOpen(4509), 10000);
            // The exit code lets tests check how the service ended after SIGTERM.
            return Process.ExitCode;
        }

        public void Restart(params (string key, string value)[] settings)
        {
            Stop();
            Start(settings);
        }

        /// <summary>What the service has logged since it was last started.</summary>
        public string Log()
        {
            // With no log file yet, callers get an empty string.
            if (!File.Exists(LogFile))
                return string.Empty;
            // FileShare.ReadWrite and Delete let the file be read while the service still has it
            // open for writing.
            using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                // Math.Min keeps the seek inside a log that is now shorter than _logStart. For
                // example, if _logStart is 5000 and the file is 1200 bytes, the seek goes to 1200
                // and the read returns an empty string.
                stream.Seek(Math.Min(_logStart, stream.Length), SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }

        public string Device(string relativePath) => Path.Combine(Devices, relativePath);

        /// <summary>Fills a capture device folder with JPEG frames of the given size.</summary>
        public void AttachCapture(string name, int width, int height, int frames = 3)
        {
            // Each capture device is a folder capture/<name> under Devices.
            var folder = Device(Path.Combine("capture", name));
            Directory.CreateDirectory(folder);
            for (var i = 0; i < frames; i++)
                using (var image = new Bitmap(width, height))
                {
                    using (var graphics = Graphics.FromImage(image))
                        graphics.Clear(Color.FromArgb(40 * i, 90, 160));
                    image.Save(Path.Combine(folder, $"frame{i}.jpg"), ImageFormat.Jpeg);
                }
        }

        public void WriteDevice(string relativePath, string text)
        {
            // Creates any missing parent folders first; an existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(Device(relativePath)));
            File.WriteAllText(Device(relativePath), text);
        }

        /// <summary>Removes every attached device.</summary>
        public void DetachAll()
        {
            // Removes only subfolders; plain files directly under Devices stay.
            foreach (var folder in Directory.GetDirectories(Devices))
                Directory.Delete(folder, true);
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before any sleep, so one that already holds returns at
            // once. It is polled every 100 ms, and the timeout fails the test through Assert
            // rather than throwing.
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
                Thread.Sleep(100);
            }
        }

        static bool PortOpen(int port)
        {
            try
            {
                // A completed TCP connect counts as open; a refused connection throws
                // SocketException and gives false, while any other exception propagates.
                using (var client = new TcpClient("localhost", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Stops the process before restoring the config and deleting the devices folder.
            Stop();
            File.WriteAllText(ConfigFile, _originalConfig);
            Directory.Delete(Devices, true);
        }
    }

    /// <summary>
    /// A client of the running service through the test client's generated proxy, collecting the
    /// events the service pushes.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class TestClient : IImageCaptureServiceCallback, IDisposable
    {
        /// <summary>
        /// Filled from WCF callback threads that may run at once (ConcurrencyMode.Multiple), hence
        /// a concurrent queue.
        /// </summary>
        public readonly ConcurrentQueue<ImageCaptureEvent> Events = new ConcurrentQueue<ImageCaptureEvent>();
        public readonly ImageCaptureServiceClient Proxy;

        public TestClient()
        {
            // The InstanceContext makes this object the target of the service's callbacks.
            Proxy = Open(() => new ImageCaptureServiceClient(new InstanceContext(this), Binding(), new EndpointAddress("net.tcp://localhost:4509/ImageCapture")));
        }

        /// <summary>
        /// Mono's net.tcp client can wait without end for the service's answer to a new connection's
        /// preamble (seen right after another client was aborted): a channel not open within 10 s
        /// is aborted and a new one created, three at most.
        /// </summary>
        static T Open<T>(Func<T> create)
        {
            for (var attempt = 1; ; attempt++)
            {
                var channel = (ICommunicationObject)create();
                // Open runs on a pool thread, so a hung open can be left behind after 10 s instead
                // of blocking the test.
                if (Task.Run(() => channel.Open()).Wait(10000))
                    return (T)channel;
                channel.Abort();
                // After the third aborted attempt, the aborted channel is returned as it is.
                if (attempt == 3)
                    return (T)channel;
            }
        }

        public static NetTcpBinding Binding()
        {
            // Security off, and size limits raised to int.MaxValue so large image payloads fit in
            // one message.
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            return binding;
        }

        public void ImageServiceMessage(ImageCaptureEvent imageCaptureEvent) => Events.Enqueue(imageCaptureEvent);

        /// <summary>
        /// Only the synchronous callback is implemented; the asynchronous pair throws.
        /// </summary>
        public IAsyncResult BeginImageServiceMessage(ImageCaptureEvent imageCaptureEvent, AsyncCallback callback, object asyncState) => throw new NotSupportedException();

        public void EndImageServiceMessage(IAsyncResult result) => throw new NotSupportedException();

        /// <summary>The next event of the given command, skipping others.</summary>
        public ImageCaptureEvent Next(CommandType command, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                // Events of other commands are dequeued and dropped, so a later Next or Collect
                // never sees them. An empty queue is polled every 10 ms, and on timeout a
                // TimeoutException is thrown rather than an assertion.
                if (Events.TryDequeue(out var e))
                {
                    if (e.Command == command)
                        return e;
                }
                else
                    Thread.Sleep(10);
            }
            throw new TimeoutException($"no {command} event");
        }

        /// <summary>The events that arrive within the given time.</summary>
        public List<ImageCaptureEvent> Collect(int milliseconds)
        {
            // Sleeps the whole time first, then drains everything, including events already queued
            // before the call.
            Thread.Sleep(milliseconds);
            var events = new List<ImageCaptureEvent>();
            while (Events.TryDequeue(out var e))
                events.Add(e);
            return events;
        }

        public void Clear()
        {
            while (Events.TryDequeue(out _))
            {
            }
        }

        /// <summary>
        /// A channel on the service's own contract, for the operation the generated proxy lacks
        /// (StartWithJsonOptions); its events arrive in the same queue.
        /// </summary>
        public Contract.IImageCaptureService OpenServiceContract()
        {
            // The factory is kept so Dispose can abort it; the callback object routes events into
            // this client's queue.
            _factory = new DuplexChannelFactory<Contract.IImageCaptureService>(new InstanceContext(new ContractCallback(this)), Binding(), new EndpointAddress("net.tcp://localhost:4509/ImageCapture"));
            return Open(_factory.CreateChannel);
        }

        DuplexChannelFactory<Contract.IImageCaptureService> _factory;

        [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
        class ContractCallback : Contract.IPushImageDataCallback
        {
            readonly TestClient _client;

            public ContractCallback(TestClient client)
            {
                _client = client;
            }

            /// <summary>
            /// Copies the contract's event into the proxy's type. Command is cast by numeric value,
            /// so this relies on the two enums using the same numbers.
            /// </summary>
            public void ImageServiceMessage(Contract.ImageCaptureEvent e) =>
                _client.ImageServiceMessage(new ImageCaptureEvent { Command = (CommandType)e.Command, Message = e.Message, ImageData = e.ImageData });
        }

        public void Dispose()
        {
            // _factory is null when OpenServiceContract was never called. Both channels are
            // aborted rather than closed.
            _factory?.Abort();
            Proxy.Abort();
        }
    }
}
