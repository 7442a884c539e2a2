/*
 * Streams video from a DirectShow capture device, chosen from a configured name or from the
 * trigger hardware's device information, and turns frames into events for the client. Start opens
 * the device at its largest resolution and wires video_NewFrame to it. For each frame,
 * video_NewFrame feeds the recorder and throttles JPEG previews to the configured rate. When a
 * hardware trigger or TriggerClick has set _singleClickTriggered, it sends one full-size still in
 * place of that frame's preview. Initialise must run first so the codecs, throttle interval and
 * trigger exist, and ForceStop, shared by Stop and Dispose, tears everything down once under a
 * lock.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using PellaBex;
using NLog;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Bravevex.Endoscopy.ImageCaptureService.Intrastructure;
using System.Drawing.Imaging;
using Bravevex.Endoscopy.ImageCaptureService.VideoCapture;

namespace Bravevex.Endoscopy.ImageCaptureService.Devices.DirectShowDevice
{
    public class DirectShowUsbDevice : IDisposable, IImageCaptureDevice, IImageCaptureDeviceVideoRecording, IImageCaptureDeviceMockTrigger
    {
        /// <summary>
        /// Owns recording; frames reach it only through video_NewFrame, and
        /// StartRecording/StopRecording just forward to it.
        /// </summary>
        private readonly AforgeVideoCaptureWrapper _videoRecordingWrapper = new AforgeVideoCaptureWrapper();

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Measures time since the last sent frame; started on the first frame when throttling is
        /// on and restarted each time a frame is sent.
        /// </summary>
        private readonly Stopwatch _frameTimer = new Stopwatch();

        /// <summary>
        /// Minimum milliseconds between sent frames, or null for no throttle.
        /// </summary>
        private int? _frameMillisecondsMaxFrequency;

        private System.Drawing.Imaging.ImageCodecInfo _jpegImageCodec;

        private EncoderParameters _qualityEncoderParamsPreview;

        private EncoderParameters _qualityEncoderParamsStill;

        /// <summary>
        /// False leaves stills as PNG; ConfigureImageOutput sets it true for client API version 20
        /// and above.
        /// </summary>
        private bool _captureStillIsJpeg;

        /// <summary>
        /// Set by the hardware trigger or TriggerClick and cleared by the frame handler once it
        /// sends the still, so several presses before the next sent frame yield a single still.
        /// </summary>
        private bool _singleClickTriggered;

        /// <summary>
        /// Null whenever no capture is running; set in Start, cleared by ForceStop or by the frame
        /// handler after shutdown.
        /// </summary>
        private VideoCaptureDevice _videoSource;

        /// <summary>
        /// Guards _isShuttingDown and _isShutDown so concurrent Stop or Dispose calls run the
        /// teardown only once.
        /// </summary>
        private readonly object _shuttingDownLock = new object();
        private bool _isShuttingDown;

        private bool _isShutDown;

        private bool _initialised;

        /// <summary>
        /// Hardware trigger monitor; created in Initialise or again in Start, and stopped and set
        /// to null by ForceStop.
        /// </summary>
        private GCSTrigger _trigger;

        private string _deviceInformationVideoDeviceName; // usb device name from DeviceInformation

        /// <summary>
        /// Runs once per instance; later calls return at once and their arguments are ignored.
        /// Example: maxFramesPerSecond 15 gives floor(1000/15) = 66 ms between sent frames, while
        /// 2000 gives floor(0.5) = 0 and a negative rate gives a negative value, both of which
        /// clear the throttle.
        /// </summary>
        public void Initialise(int captureInstanceNumber, int clientApiVersion, int? maxFramesPerSecond)
        {
            if (_initialised)
            {
                return;
            }

            ConfigureImageOutput(clientApiVersion);

            if (maxFramesPerSecond.HasValue)
            {
                _frameMillisecondsMaxFrequency = (Int32)Math.Floor((double)1000 / maxFramesPerSecond.Value);
                if (_frameMillisecondsMaxFrequency <= 0)
                {
                    _frameMillisecondsMaxFrequency = null;
                }
            }

            CaptureDeviceInstanceNumber = captureInstanceNumber;
            // Falling edges from the trigger device call Triggered, which only flags the next sent
            // frame as a still.
            _trigger = new GCSTrigger(TriggerDeviceType.XI100D_SDI, TriggerEdgeType.FallingEdge);
            _trigger.triggered += Triggered;
            _initialised = true;
        }

        /// <summary>
        /// Preview quality 60 applies to every client; the still format depends on the client API
        /// version, e.g. 11 keeps PNG stills while 20 switches them to JPEG at quality 90.
        /// </summary>
        private void ConfigureImageOutput(int clientApiVersion)
        {
            _jpegImageCodec = Utils.GetImageCodecInfo("image/jpeg");
            _qualityEncoderParamsPreview = Utils.GetEncoderParametersForQuality(60);

            if (clientApiVersion < 20)
            {
                // client would be V1.0 or 1.1 and only support PNG
                return;
            }

            _captureStillIsJpeg = true;
            _qualityEncoderParamsStill = Utils.GetEncoderParametersForQuality(90);
        }

        private void Triggered(TriggerArgs e)
        {
            _logger.Info("Trigger press detected");
            _singleClickTriggered = true;
        }

        public void Dispose()
        {
            ForceStop();
        }

        public string UsbDeviceName { get { return _deviceInformationVideoDeviceName; } }

        /// <summary>
        /// Returns false without throwing on any failure: no device raises NoVideoDeviceAvailable,
        /// and an exception raises ExceptionMessage and runs ForceStop. _isShutDown is reset first
        /// so the frame handler does not treat the new feed as shut down.
        /// </summary>
        public bool Start()
        {
            try
            {
                _logger.Info("Starting DirectShow Device");

                // A device stopped before starts again with a new trigger monitor.
                _isShutDown = false;
                if (_trigger == null)
                {
                    _trigger = new GCSTrigger(TriggerDeviceType.XI100D_SDI, TriggerEdgeType.FallingEdge);
                    _trigger.triggered += Triggered;
                }

                // first attempt to get the device information from config

                string deviceMoniker = null;
                _deviceInformationVideoDeviceName = null;

                // A configured name wins; if it is blank or its moniker lookup gives null, the
                // name from the trigger's device information is tried instead.
                if (!string.IsNullOrWhiteSpace(Settings.DirectShowVideoInputDeviceName))
                {
                    _deviceInformationVideoDeviceName = Settings.DirectShowVideoInputDeviceName;
                    deviceMoniker = Utils.GetMonikerForCaptureDevice(Settings.DirectShowVideoInputDeviceName);
                }

                //  if not the get it from the trigger
                if (deviceMoniker == null)
                {
                    _deviceInformationVideoDeviceName = _trigger.deviceInformation.VideoDeviceName;
                    deviceMoniker = Utils.GetMonikerForCaptureDevice(_trigger.deviceInformation.DirectShowVideoStreamName);
                }

                // check we found a device
                if (deviceMoniker == null)
                {
                    // Cleared so UsbDeviceName reports no device when neither lookup found one.
                    _deviceInformationVideoDeviceName = null;
                    RaiseEventAction(CommandType.NoVideoDeviceAvailable, string.Empty, null);
                    return false;
                }

                _logger.Info("Found device: {0}", _deviceInformationVideoDeviceName);

                // Drops any press made while the device was stopped.
                _singleClickTriggered = false;
                _videoSource = new VideoCaptureDevice(deviceMoniker);
                _videoSource.NewFrame += video_NewFrame;
                // Picks the widest capability, the taller one on ties; with no capabilities First
                // throws and the catch below stops the device.
                _videoSource.VideoResolution = _videoSource.VideoCapabilities
                    .OrderByDescending(o => o.FrameSize.Width)
                    .ThenByDescending(o => o.FrameSize.Height)
                    .First();
                _videoSource.Start();
                _logger.Info("DirectShow capture started");

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                RaiseEventAction(CommandType.ExceptionMessage, ex.Message, null);
                // Releases the trigger and any half-started feed and marks the device shut down.
                ForceStop();
                return false;
            }
            return true;
        }

        public void Stop()
        {
            ForceStop();
        }

        public bool StartRecording(string uniqueIdentifier)
        {
            return _videoRecordingWrapper.StartRecording(uniqueIdentifier);
        }

        public string StopRecording()
        {
            return _videoRecordingWrapper.StopRecording();
        }

        public event EventHandler<ImageCaptureEventRaisedArgs> OnEventRaised;

        /// <summary>
        /// Gets the capture device instance number (number of times a device
        /// has been captured).
        /// </summary>
        public int CaptureDeviceInstanceNumber { get; private set; }
        /// <summary>
        /// Software path to the same flag the hardware trigger sets, so the next sent frame becomes
        /// a still.
        /// </summary>
        public void TriggerClick()
        {
            _logger.Info("Software trigger press detected");
            _singleClickTriggered = true;
        }

        /// <summary>
        /// Teardown order is trigger, then video feed, then recording; NewFrame is detached and the
        /// capture thread waited for before the recorder is stopped, so no frame is added while it
        /// closes. A failure in the trigger step is logged and the rest continues, while any other
        /// failure raises ExceptionMessage. The finally block marks the device shut down even after
        /// a failure, so a later call only logs a warning.
        /// </summary>
        private void ForceStop()
        {
            lock (_shuttingDownLock)
            {
                if (_isShutDown)
                {
                    _logger.Warn("ForceStop() called but device already shut-down");
                }

                // ignore if we are already trying to shut down
                if (_isShuttingDown || _isShutDown)
                {
                    return;
                }

                try
                {
                    _isShuttingDown = true;
                    _logger.Info("Stopping DirectShow device...");

                    _logger.Info("Stopping trigger monitor...");
                    try
                    {
                        if (_trigger == null)
                        {
                            _logger.Warn("Trigger should never be null during Stop()");
                        }

                        if (_trigger != null)
                        {
                            _trigger.Stop();
                            _trigger.triggered -= Triggered;
                            _trigger = null;
                            _logger.Info("Trigger monitor stopped");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Unable to stop trigger mointor");
                    }

                    _logger.Info("Disabling video feed...");
                    if (_videoSource != null)
                    {
                        _videoSource.NewFrame -= video_NewFrame;
                        _videoSource.SignalToStop();
                        _videoSource.WaitForStop();
                        _videoSource = null;
                        _logger.Info("Video feed disabled");
                    }

                    if (IsRecording)
                    {
                        _logger.Info("Stopping video recording... (internal). Recording should be stopped prior to full stop...");
                        this.StopRecording();
                        _logger.Info("Video recording stopped (internal)");
                    }

                    _logger.Info("DirectShow device stopped");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);

                    RaiseEventAction(CommandType.ExceptionMessage, ex.Message, null);
                }
                finally
                {
                    _isShuttingDown = false;
                    _isShutDown = true;
                }
            }
        }

        /// <summary>
        /// Raises OnEventRaised only when a handler is attached; with none the event is dropped.
        /// </summary>
        private void RaiseEventAction(CommandType cmd, string s, byte[] b)
        {
            if (OnEventRaised != null)
            {
                OnEventRaised(this, new ImageCaptureEventRaisedArgs(cmd, s, b));
            }
        }

        #region streaming

        /// <summary>
        /// Runs on the capture thread for each frame. Every frame goes to the recorder, but a frame
        /// is sent only once the throttle interval has passed, and a pending trigger bypasses the
        /// throttle. Example at 66 ms: a frame 40 ms after the last sent one is skipped unless a
        /// trigger is pending, and one at 70 ms is sent and restarts the timer.
        /// </summary>
        private void video_NewFrame(object sender, NewFrameEventArgs args)
        {
            if (_isShutDown)
            {
                VideoCaptureDevice captureDevice = (VideoCaptureDevice)sender;
                captureDevice.NewFrame -= video_NewFrame;
                // This handler runs on the capture thread, so it signals the stop without waiting
                // for that thread to end.
                captureDevice.SignalToStop();

                _videoSource = null;
                _logger.Warn("Video feed disabled (new frame handler)");
                return;
            }

            if (_frameMillisecondsMaxFrequency.HasValue && !_frameTimer.IsRunning)
            {
                _frameTimer.Start();
            }

            if (IsRecording)
            {
                // The recorder gets its own copy, separate from the frame encoded below, including
                // frames the throttle then skips.
                _videoRecordingWrapper.AddFrame((Bitmap)args.Frame.Clone());
            }

            if (_frameMillisecondsMaxFrequency.HasValue && _frameTimer.ElapsedMilliseconds < _frameMillisecondsMaxFrequency && _singleClickTriggered == false)
            {
                // throttle frame sending
                return;
            }

            if (_frameMillisecondsMaxFrequency.HasValue)
            {
                _frameTimer.Restart();
            }

            Bitmap image = args.Frame;
            // ISO 8601 round-trip UTC time, carried as the message of preview events only.
            string timestamp = DateTime.UtcNow.ToString("O");

            // A pending trigger replaces this frame's preview with a still of the frame at full
            // size.
            if (_singleClickTriggered)
            {
                _singleClickTriggered = false;
                Utils.SingleBeep();
                // single image needs to send in JPEG format w/specified compression
                var imgData = _captureStillIsJpeg ? Utils.ConvertBitmapWithCodecEncoderToBytes(image, _jpegImageCodec, _qualityEncoderParamsStill) : Utils.ConvertBitmapToPngBytes(image);
                RaiseEventAction(CommandType.SingleClick, string.Empty, imgData);
            }
            else
            {
                // Previews are scaled to at most 500 pixels high.
                var resizedHW = CalculateNewWidthAndHeight(image.Width, image.Height, 500);
                byte[] imgData = ResizeImageToJpegByteArray(image, resizedHW.newWidth, resizedHW.newHeight, _jpegImageCodec, _qualityEncoderParamsPreview); // streaming preview always sent as JPEG
                RaiseEventAction(CommandType.PreviewStreamImage, timestamp, imgData);
            }
        }

        /// <summary>
        /// Cache of the last size calculation, shared by all instances because the fields are
        /// static.
        /// </summary>
        private static int _prevImgWidth, _prevImgHeight, _prevMaxHeight, _prevResultNewWidth, _prevResultNewHeight;

        /// <summary>
        /// Keeps the aspect ratio and truncates to whole pixels, returning the cached result for
        /// repeated inputs. Example: 1280x1000 with maxHeight 500 gives scale 0.5 and 640x500,
        /// while 640x480 is returned unchanged.
        /// </summary>
        private static (int newWidth, int newHeight) CalculateNewWidthAndHeight(int width, int height, int maxHeight)
        {
            if (width == _prevImgWidth && height == _prevImgHeight && maxHeight == _prevMaxHeight)
            {
                // same as last iteration
                return (newWidth: _prevResultNewWidth, newHeight: _prevResultNewHeight);
            }

            _prevImgWidth = width;
            _prevImgHeight = height;
            _prevMaxHeight = maxHeight;

            if (height <= maxHeight)
            {
                // no resize required
                _prevResultNewWidth = width;
                _prevResultNewHeight = height;
            }
            else
            {
                double scale = (double)maxHeight / height;
                double newWidth = width * scale;
                double newHeight = height * scale;
                _prevResultNewWidth = (int)newWidth;
                _prevResultNewHeight = (int)newHeight;
            }

            return (newWidth: _prevResultNewWidth, newHeight: _prevResultNewHeight);

        }

        /// <summary>
        /// Scales with the Bitmap size constructor and encodes with the given codec and parameters;
        /// the stream and the scaled bitmap are disposed, and the source image stays with the
        /// caller.
        /// </summary>
        private static byte[] ResizeImageToJpegByteArray(Image img, int width, int height, System.Drawing.Imaging.ImageCodecInfo codec, EncoderParameters encoderParameters)
        {
            using (var ms = new MemoryStream())
            {
                using (var resized = new Bitmap(img, width, height))
                {
                    resized.Save(ms, codec, encoderParameters);
                    return ms.ToArray();
                }
            }
        }

        #endregion streaming
        public bool SupportsRecording
        {
            get { return true; }
        }

        /// <summary>
        /// Reflects the wrapper's state; ForceStop checks it to stop a recording still running.
        /// </summary>
        public bool IsRecording { get { return _videoRecordingWrapper.IsRecording; } }
    }
}
