/*
 * Captures PAL video from a Sensoray 2253 board, found by its fixed DirectShow device name, and
 * turns every frame into a JPEG preview event, plus a still when a trigger is pending. Start opens
 * the DirectShow feed only after mid2253Wrapper.Connect has configured the board, and
 * video_NewFrame keeps the board in PAL and at 720x576 while it runs. Initialise must run first to
 * set the codecs and the trigger. Stop waits a configured delay before the shared ForceStop, which
 * stops the trigger, feed and recording and then disconnects the board.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using PellaBex;
using NLog;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Bravevex.Endoscopy.ImageCaptureService.Intrastructure;
using Bravevex.Endoscopy.ImageCaptureService.VideoCapture;

namespace Bravevex.Endoscopy.ImageCaptureService.Devices.Sensoray
{
    public class SensorayDevice : IDisposable, IImageCaptureDevice, IImageCaptureDeviceVideoRecording, IImageCaptureDeviceMockTrigger
    {
        private const string CaptureDeviceName = "Sensoray 2253 Capture A"; // As seen in device manager list of capture devices

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly AforgeVideoCaptureWrapper _videoRecordingWrapper = new AforgeVideoCaptureWrapper();

        /// <summary>
        /// Size requested from the board; a frame of another size makes the handler ask for it
        /// again, and it sets the minimum still size.
        /// </summary>
        private readonly int _imageWidth = 720;
        private readonly int _imageHeight = 576;

        /// <summary>
        /// Trigger monitor bound to the 2253 board; created in Initialise or again in Start after
        /// ForceStop has cleared it.
        /// </summary>
        private GCSTrigger _trigger;

        /// <summary>
        /// Set by the trigger or TriggerClick; the frame handler clears it when it sends a still.
        /// </summary>
        private bool _singleClickTriggered;

        private VideoCaptureDevice _videoSource;

        private readonly object _shuttingDownLock = new object();
        private bool _isShuttingDown;

        private bool _isShutDown;

        private bool _initialised;

        private ImageCodecInfo _jpegImageCodec;
        private EncoderParameters _qualityEncoderParamsPreview;
        private EncoderParameters _qualityEncoderParamsStill;

        private bool _captureStillIsJpeg;

        /// <summary>
        /// Last size message logged, so a steady wrong size is logged and re-requested only once
        /// until the size changes.
        /// </summary>
        private string _lastSizeMessage;

        /// <summary>
        /// Runs once per instance. maxFramesPerSecond is not used here: this device sends a preview
        /// for every frame.
        /// </summary>
        public void Initialise(int captureInstanceNumber, int clientApiVersion, int? maxFramesPerSecond)
        {
            if (_initialised)
            {
                return;
            }

            ConfigureImageOutput(clientApiVersion);

            CaptureDeviceInstanceNumber = captureInstanceNumber;
            _trigger = new GCSTrigger(TriggerDeviceType.DLL2253, TriggerEdgeType.FallingEdge);
            _trigger.triggered += Triggered;
            _initialised = true;
        }

        /// <summary>
        /// Previews use JPEG quality 70; stills stay PNG for client API versions below 20 and
        /// become JPEG at quality 90 from 20 on.
        /// </summary>
        private void ConfigureImageOutput(int clientApiVersion)
        {
            _jpegImageCodec = Utils.GetImageCodecInfo("image/jpeg");
            _qualityEncoderParamsPreview = Utils.GetEncoderParametersForQuality(70);

            if (clientApiVersion < 20)
            {
                // Client is v1.0 or 1.1 and only support PNG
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

        /// <summary>
        /// Returns false on any failure. The board must connect before the DirectShow feed starts;
        /// a failed Connect is followed by Disconnect, then NoVideoDeviceAvailable when no board is
        /// present or ExceptionMessage with the error text otherwise.
        /// </summary>
        public bool Start()
        {
            try
            {
                _logger.Info("Starting Sensoray Device");

                // A device stopped before starts again with a new trigger monitor.
                _isShutDown = false;
                if (_trigger == null)
                {
                    _trigger = new GCSTrigger(TriggerDeviceType.DLL2253, TriggerEdgeType.FallingEdge);
                    _trigger.triggered += Triggered;
                }

                string deviceMoniker = Utils.GetMonikerForCaptureDevice(CaptureDeviceName);

                if (deviceMoniker == null)
                {
                    RaiseEventAction(CommandType.NoVideoDeviceAvailable, string.Empty, null);
                    return false;
                }

                string error = null;
                if (!mid2253Wrapper.Connect(ref error))
                {
                    // call the disconnect just in case we managed to call open the board and are holding open the sensoray video port > which causes weirdness for next usage
                    try
                    {
                        mid2253Wrapper.Disconnect();
                    }
                    catch
                    {
                        //ignored
                    }

                    // Compared with the wrapper's constant, which Connect assigns when it counts
                    // fewer than one device.
                    if (error == mid2253Wrapper.NoSensorayDevicesFound)
                    {
                        RaiseEventAction(CommandType.NoVideoDeviceAvailable, string.Empty, null);
                        return false;
                    }
                    
                    RaiseEventAction(CommandType.ExceptionMessage, error, null);
                    return false;
                }

                _singleClickTriggered = false;
                _videoSource = new VideoCaptureDevice(deviceMoniker);
                _videoSource.NewFrame += video_NewFrame;
                _videoSource.Start();

                // The overlay is set after the feed starts; a null setting keeps the blank overlay
                // that Connect wrote.
                if (Settings.VideoOverlayMessage != null)
                {
                    // only set the OSD Message if we have one configured
                    mid2253Wrapper.SetOSD(Settings.VideoOverlayMessage.Trim());
                }

                _logger.Info("Sensoray capture started");

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                RaiseEventAction(CommandType.ExceptionMessage, ex.Message, null);
                ForceStop();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Blocks the calling thread for SensorayStopSleepSeconds before stopping; Dispose stops
        /// without that wait.
        /// </summary>
        public void Stop()
        {
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(Settings.SensorayStopSleepSeconds));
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

        public string UsbDeviceName { get { return null; } } // not used for non-DirectShow capture devices


        public bool SupportsRecording
        {
            get { return true; }
        }

        public bool IsRecording { get { return _videoRecordingWrapper.IsRecording; } }
        public void TriggerClick()
        {
            _logger.Info("Software trigger press detected");
            _singleClickTriggered = true;
        }

        /// <summary>
        /// Runs once under _shuttingDownLock: trigger, then feed, then recording, then the board,
        /// so the board is disconnected only after the capture thread has ended and the recorder is
        /// closed. The finally block marks the device shut down even if a step threw.
        /// </summary>
        private void ForceStop()
        {
            lock(_shuttingDownLock)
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
                    _logger.Info("Stopping Sensoray device...");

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

                    _logger.Info("Disconnecting mid2253...");
                    mid2253Wrapper.Disconnect();
                    _logger.Info("Sensoray device stopped");
                }
                catch(Exception ex)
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

        private void RaiseEventAction(CommandType cmd, string s, byte[] b)
        {
            if (OnEventRaised != null)
            {
                OnEventRaised(this, new ImageCaptureEventRaisedArgs(cmd, s, b));
            }
        }

        #region streaming

        /// <summary>
        /// Sends every frame with no throttle: each frame is cloned, checked, recorded, sent as a
        /// JPEG preview at its full size and, when a trigger is pending, also sent as a still. The
        /// clone is disposed at the end of the handler.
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
            
            // ensure Sensoray device remains in the correct mode.
            // AmScope or practice doesnt always release it fast enough
            if (!mid2253Wrapper.IsVideoTypePAL())
            {
                mid2253Wrapper.SetVideoToPAL();
            }

            var image = (Bitmap)args.Frame.Clone();

            // When the size differs, SetImageSize asks the board for 720x576 again; the message
            // check limits this to the first frame of each distinct wrong size.
            if (image.Width != _imageWidth || image.Height != _imageHeight)
            {
                var msg = $"Image size is {image.Width}x{image.Height} not the requested {_imageWidth}x{_imageHeight}";
                if (_lastSizeMessage != msg)
                {
                    _lastSizeMessage = msg;
                    _logger.Info(msg);
                    int sensorayWidth = _imageWidth;
                    int sensorayHeight = _imageHeight;
                    SensorayDll.SetImageSize(sensorayWidth, sensorayHeight, 0, 0);
                }
            }

            if (IsRecording)
            {
                _videoRecordingWrapper.AddFrame(image);
            }

            // All Sensoray results are sent at JPEG, for ease and guaranteed type-checking, so PSD app doesnt
            // have to assume (but risk) PNG, with possible upgrade to JPEG
            // To avoid the possibility of unecessarily re-encoding, the preview frames are now also JPEG encoded at the configured resolution
            var previewImageData = Utils.ConvertBitmapWithCodecEncoderToBytes(image, _jpegImageCodec, _qualityEncoderParamsPreview);
            RaiseEventAction(CommandType.PreviewStreamImage, string.Empty, previewImageData);

            if (_singleClickTriggered)
            {
                _singleClickTriggered = false;
                Utils.SingleBeep();

                // Stills are at least 720 wide. Example: 720x576 stays 720x576, 640x480 becomes
                // 720x576, and 1440x1152 stays 1440x1152.
                var w = image.Width >= this._imageWidth ? image.Width : this._imageWidth;
                var h = image.Width >= this._imageWidth ? image.Height : this._imageHeight;

                byte[] imgData = this.ResizeImageAndExportBytes(image, w, h, _captureStillIsJpeg);
                RaiseEventAction(CommandType.SingleClick, string.Empty, imgData);
            }

            image.Dispose();
        }

        /// <summary>
        /// When the sizes differ it redraws the frame into a new bitmap of the target size with
        /// bicubic scaling, and otherwise it works on a clone, so the temporary bitmap can always
        /// be disposed without touching the caller's image. Encoding follows _captureStillIsJpeg:
        /// JPEG at still quality or PNG.
        /// </summary>
        private byte[] ResizeImageAndExportBytes(Bitmap image, int width, int height, bool saveAsJpeg)
        {
            Bitmap temp;
            if (image.Width != width || image.Height != height)
            {
                temp = new Bitmap(width, height);
                using (var graphics = Graphics.FromImage(temp))
                {
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, new Rectangle(System.Drawing.Point.Empty, temp.Size), new Rectangle(System.Drawing.Point.Empty, image.Size), GraphicsUnit.Pixel);
                }
            }
            else
            {
                // resize not needed but drop the reference since we're going to dispose it soon
                temp = (Bitmap)image.Clone();
            }

            var imgData = _captureStillIsJpeg ? Utils.ConvertBitmapWithCodecEncoderToBytes(temp, _jpegImageCodec, _qualityEncoderParamsStill) : Utils.ConvertBitmapToPngBytes(temp);
            temp.Dispose();

            return imgData;
        }
        #endregion

    }
}
