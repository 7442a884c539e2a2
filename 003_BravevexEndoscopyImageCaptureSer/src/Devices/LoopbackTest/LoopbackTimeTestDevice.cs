using System;
using System.Drawing;
using System.Threading;
using Bravevex.Endoscopy.ImageCaptureService.Intrastructure;
using NLog;

namespace Bravevex.Endoscopy.ImageCaptureService.Devices.LoopbackTest
{
    /// <summary>
    /// A capture device without hardware: it streams generated frames showing their capture time,
    /// each sent with that time (UTC, round-trip format) as its message, 25 a second unless the
    /// client gives a maximum frame rate.
    /// </summary>
    public class LoopbackTimeTestDevice : IImageCaptureDevice, IImageCaptureDeviceMockTrigger
    {
        private const int DefaultFramesPerSecond = 25;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);

        private Thread _thread;
        private int _frameIntervalMilliseconds;
        private bool _captureStillIsJpeg;
        private bool _singleClickTriggered;

        public event EventHandler<ImageCaptureEventRaisedArgs> OnEventRaised;

        public int CaptureDeviceInstanceNumber { get; private set; }

        public string UsbDeviceName { get { return null; } }

        public void Initialise(int captureInstanceNumber, int clientApiVersion, int? maxFramesPerSecond)
        {
            CaptureDeviceInstanceNumber = captureInstanceNumber;
            // Clients below API version 20 only support PNG stills.
            _captureStillIsJpeg = clientApiVersion >= 20;
            // Integer division: 25 gives 40 ms, 30 gives 33 ms. Zero throws DivideByZeroException,
            // and above 1000 gives 0 ms with no wait.
            _frameIntervalMilliseconds = 1000 / (maxFramesPerSecond ?? DefaultFramesPerSecond);
        }

        public bool Start()
        {
            _logger.Info("Starting loopback test device");
            // Clears an earlier Stop so the device can start again.
            _stopEvent.Reset();
            // Background, so a running stream does not keep the process alive.
            _thread = new Thread(StreamFrames) { IsBackground = true, Name = "Loopback capture" };
            _thread.Start();
            return true;
        }

        public void Stop()
        {
            // Set before Join, or the loop never sees the stop; Join waits for the frame in
            // progress. Before any Start, _thread is null and Join is skipped.
            _stopEvent.Set();
            _thread?.Join();
            _thread = null;
            _logger.Info("Loopback test device stopped");
        }

        public void TriggerClick()
        {
            _logger.Info("Software trigger press detected");
            // Picked up by the streaming thread on its next frame; several presses within one
            // frame give one still.
            _singleClickTriggered = true;
        }

        private void StreamFrames()
        {
            using (var frame = new Bitmap(640, 480))
            using (var graphics = Graphics.FromImage(frame))
            using (var font = new Font(FontFamily.GenericSansSerif, 24))
            {
                do
                {
                    // Read once, so the drawn time and the message time match.
                    var captureTime = DateTime.UtcNow;
                    graphics.Clear(Color.Black);
                    graphics.DrawString(captureTime.ToString("HH:mm:ss.fff"), font, Brushes.White, 20, 220);

                    // Copied to a local so that an unsubscribe between check and call cannot null
                    // it.
                    var handler = OnEventRaised;
                    handler?.Invoke(this, new ImageCaptureEventRaisedArgs(CommandType.PreviewStreamImage, captureTime.ToString("O"), Utils.ConvertBitmapToJpegBytes(frame, 60)));

                    if (_singleClickTriggered)
                    {
                        _singleClickTriggered = false;
                        // Same bitmap as the preview just sent, encoded at quality 90 against the
                        // preview's 60.
                        var still = _captureStillIsJpeg ? Utils.ConvertBitmapToJpegBytes(frame, 90) : Utils.ConvertBitmapToPngBytes(frame);
                        handler?.Invoke(this, new ImageCaptureEventRaisedArgs(CommandType.SingleClick, string.Empty, still));
                    }
                } while (!_stopEvent.WaitOne(_frameIntervalMilliseconds));
            }
        }
    }
}
