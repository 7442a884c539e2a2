/*
 * Hosts the WCF capture service as one shared instance that drives a single capture device at a
 * time and relays its events to the client's callback channel. A start stops any running device,
 * builds the chosen device class by reflection, subscribes to its events and arms a five-second
 * watchdog. Frames and clicks re-arm the watchdog; if it expires, the device is stopped and
 * restarted once its USB device is seen again. Device operations take the static ImageCaptureLock,
 * and power saving is held off while a device runs through requests made on one dedicated thread.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Timers;
using Bravevex.Endoscopy.ImageCaptureService.Configuration;
using Bravevex.Endoscopy.ImageCaptureService.Devices;
using Bravevex.Endoscopy.ImageCaptureService.Devices.DirectShowDevice;
using Bravevex.Endoscopy.ImageCaptureService.Devices.LoopbackTest;
using Bravevex.Endoscopy.ImageCaptureService.Devices.Sensoray;
using Bravevex.Endoscopy.ImageCaptureService.Intrastructure;
using Bravevex.Endoscopy.ImageCaptureService.Util;
using Bravevex.Endoscopy.Web;
using Newtonsoft.Json.Linq;
using NLog;

namespace Bravevex.Endoscopy.ImageCaptureService
{
    /// <summary>
    /// Single instance and single concurrency make WCF dispatch calls one at a time to this object.
    /// The timer callback still runs on its own thread, which is why device operations also take
    /// ImageCaptureLock.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Single, InstanceContextMode = InstanceContextMode.Single)]
    public class Service : IImageCaptureService
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Monitor locks are reentrant, so StartInternal can call Stop, and StartVideoCapture can
        /// call StopVideoCapture, while already holding this lock.
        /// </summary>
        private static readonly object ImageCaptureLock = new object();

        private IImageCaptureDevice _captureDevice;
        private IPushImageDataCallback _client;
        /// <summary>
        /// Counts device creations over the service's life. The current value is passed to each new
        /// device's Initialise and logged when it starts.
        /// </summary>
        private int _captureStartsCount;

        /// <summary>
        /// Watchdog that fires once, five seconds after it was last armed, unless an activity event
        /// re-arms it first.
        /// </summary>
        private readonly Timer _frameRecievedTimer;
        private CaptureDeviceType? _currentDeviceType;
        /// <summary>
        /// Remembers the last relayed command so that runs of preview frames are logged in batches
        /// instead of one line per frame.
        /// </summary>
        private CommandType _previousCommand;
        private int _currentFrameCount;
        /// <summary>
        /// Set by Stop before it waits for the lock, so the watchdog's retry loop, which holds the
        /// lock, can see it and give up early.
        /// </summary>
        private bool _clientStopRequested;
        /// <summary>
        /// USB name reported by the last started device. The watchdog uses it to look for the same
        /// device when restarting.
        /// </summary>
        private string _captureDeviceUsbName;
        private int _clientApiVersion;

        /// <summary>
        /// Null means no frame rate limit was requested. It is passed to each new device and reused
        /// on watchdog restarts.
        /// </summary>
        private int? _maxFramesPerSecond;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        /// <summary>
        /// The execution state belongs to the thread that sets it, so every SetThreadExecutionState
        /// call runs on this one thread.
        /// </summary>
        private static readonly BlockingCollection<System.Threading.Tasks.Task<EXECUTION_STATE>> ExecutionStateCalls = StartExecutionStateThread();

        /// <summary>
        /// The background thread runs each queued task synchronously, in arrival order, and keeps
        /// waiting for more. Being a background thread, it does not keep the process alive.
        /// </summary>
        private static BlockingCollection<System.Threading.Tasks.Task<EXECUTION_STATE>> StartExecutionStateThread()
        {
            var calls = new BlockingCollection<System.Threading.Tasks.Task<EXECUTION_STATE>>();
            new System.Threading.Thread(() =>
            {
                foreach (var call in calls.GetConsumingEnumerable())
                    call.RunSynchronously();
            }) { IsBackground = true, Name = "Execution state" }.Start();
            return calls;
        }

        public Service()
        {
            // With AutoReset false, the 5000 ms watchdog fires once per arming;
            // RestartFrameRecievedTimer arms it again.
            _frameRecievedTimer = new Timer();
            _frameRecievedTimer.AutoReset = false;
            _frameRecievedTimer.Elapsed += OnFrameRecievedElapsed;
            _frameRecievedTimer.Interval = 5000;
        }

        public void ClientLastFrameCaptureToRenderDelay(TimeSpan frameDelay)
        {
        }

        /// <summary>
        /// Expects a JSON object with deviceType and clientApiVersion and an optional
        /// maxFramesPerSecond, e.g. {"deviceType":"sensoray","clientApiVersion":3}. Parse and
        /// validation failures are logged and rethrown to the caller, whereas device failures
        /// inside StartInternal come back as events and false.
        /// </summary>
        public bool StartWithJsonOptions(string jsonOptions)
        {
            try
            {
                var options = JObject.Parse(jsonOptions);
                if (options == null)
                {
                    _logger.Info($"Start options: {Environment.NewLine}{jsonOptions}");
                    throw new ArgumentException("Json options are malformed", nameof(jsonOptions));
                }

                _logger.Info($"Start options: {Environment.NewLine}{options}");

                if (!options.TryGetValue("deviceType", out var token))
                {
                    throw new ArgumentException("Property deviceType not present", nameof(jsonOptions));
                }

                var deviceTypeName = token.Value<string>();
                // Matching ignores case. An unknown name falls back to the loopback test device
                // instead of failing the start.
                if (!Enum.TryParse(deviceTypeName, true, out CaptureDeviceType deviceType))
                {
                    deviceType = CaptureDeviceType.LoopBackTest;
                    _logger.Error($"Unable to find capture type of {deviceTypeName}. Using LoopBackTest.");
                }

                if (!options.TryGetValue("clientApiVersion", out token))
                {
                    throw new ArgumentException("Property clientApiVersion not present", nameof(jsonOptions));
                }

                // Values below -1 are clamped to -1, the same value Start passes when no version
                // is known.
                var clientApiVersion = Math.Max(-1, token.Value<int>());

                int? maxFramesPerSecond = null;
                if (options.TryGetValue("maxFramesPerSecond", out token))
                {
                    // Zero or any negative value means no limit: 0 and -5 both end as null, while
                    // 30 stays 30.
                    maxFramesPerSecond = Math.Max(-1, token.Value<int>());
                    if (maxFramesPerSecond <= 0)
                    {
                        maxFramesPerSecond = null;
                    }
                }

                return StartInternal(deviceType, clientApiVersion, maxFramesPerSecond);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to start image capture. Json options are malformed.");
                throw;
            }
        }

        public bool StartWithClientVersion(CaptureDeviceType deviceType, int clientApiVersion)
        {
            return StartInternal(deviceType, clientApiVersion, null);
        }

        /// <summary>
        /// Entry point without version or frame limit: it passes -1 as the client API version and
        /// null as the limit.
        /// </summary>
        public bool Start(CaptureDeviceType deviceType)
        {
            return StartInternal(deviceType, -1, null);
        }

        bool StartInternal(CaptureDeviceType deviceType, int clientApiVersion, int? maxFramesPerSecond)
        {
            lock (ImageCaptureLock)
            {
                // Only one device runs at a time. A running one is fully stopped first, which also
                // clears the client and releases the power-saving request before this start
                // re-acquires them.
                if (_captureDevice != null)
                {
                    Stop();
                }

                _logger.Info($"Start called with ({deviceType},{clientApiVersion}{(maxFramesPerSecond.HasValue ? $", {maxFramesPerSecond}" : "")})");

                // Reads the callback channel of the WCF call in progress, so this must run inside
                // a service operation. The stored client is replaced on every start.
                _client = OperationContext.Current.GetCallbackChannel<IPushImageDataCallback>();

                try
                {
                    var success = StartDevice(deviceType, clientApiVersion, maxFramesPerSecond);
                    if (success)
                    {
                        // Tells the client the scope is connected. This command is also one of
                        // those that re-arm the watchdog in EventRaised.
                        EventRaised(null, new ImageCaptureEventRaisedArgs(CommandType.ScopeConnectedMessage));

                        SuspendPowerSaving(true);
                    }

                    return success;
                }
                catch (DllNotFoundException ex)
                {
                    _logger.Error(ex, "Unable to find dlls for " + deviceType);
                    EventRaised(null, new ImageCaptureEventRaisedArgs(CommandType.DriversMissing, string.Empty));
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to start capture for " + deviceType);
                    EventRaised(null, new ImageCaptureEventRaisedArgs(CommandType.ExceptionMessage, ex.Message));
                    return false;
                }
            }
        }

        /// <summary>
        /// Blocks the caller until the execution state thread has run the request, so its result
        /// can be logged here.
        /// </summary>
        private void SuspendPowerSaving(bool suspendPowerSaving)
        {
            // ES_CONTINUOUS on its own clears the earlier SYSTEM_REQUIRED request. This state is
            // per thread, so the call runs on the execution state thread that made the request.
            var call = new System.Threading.Tasks.Task<EXECUTION_STATE>(() => SetThreadExecutionState(suspendPowerSaving 
                ? EXECUTION_STATE.ES_SYSTEM_REQUIRED | EXECUTION_STATE.ES_CONTINUOUS 
                : EXECUTION_STATE.ES_CONTINUOUS));
            ExecutionStateCalls.Add(call);
            var res = call.GetAwaiter().GetResult();

            // SetThreadExecutionState returns the previous state, or zero when the call fails.
            if (res == 0)
            {
                _logger.Info($"Failed to {(suspendPowerSaving ? "disable" : "re-enable")} system power saving. Return code: {res}");
            }
            else
            {
                _logger.Info($"System power saving {(suspendPowerSaving ? "disabled" : "re-enabled")}");
            }
        }

        /// <summary>
        /// The type, version and frame limit are stored first, so the watchdog can restart with the
        /// same settings even if this start later throws.
        /// </summary>
        bool StartDevice(CaptureDeviceType deviceType, int clientApiVersion, int? maxFramesPerSecond)
        {
            _currentDeviceType = deviceType;
            _clientApiVersion = clientApiVersion;
            _maxFramesPerSecond = maxFramesPerSecond;

            var type = GetDeviceTypeClass(deviceType);
            if (type == null)
            {
                throw new NotImplementedException($"Device type {deviceType} not yet supported");
            }

            // Device classes are built through a public parameterless constructor, and a class
            // without one is reported as not supported.
            var ctor = type.GetConstructor(Type.EmptyTypes);
            if (ctor == null)
            {
                throw new NotImplementedException($"Device type {deviceType} missing parameterless ctor");
            }

            _captureDevice = (IImageCaptureDevice)ctor.Invoke(null);

            // The counter rises on every attempt, watchdog restarts included: the first device is
            // instance 1, the next 2, and so on.
            _captureStartsCount++;
            _logger.Info("Starting new instance: {0}", _captureStartsCount);

            _captureDevice.Initialise(_captureStartsCount, clientApiVersion, maxFramesPerSecond);
            // The handler is attached after Initialise and before Start, so only events raised
            // from Start onward reach EventRaised.
            _captureDevice.OnEventRaised += EventRaised;

            var deviceStarted = _captureDevice.Start();
            _captureDeviceUsbName = _captureDevice.UsbDeviceName;

            // The watchdog only runs for a device that started; a failed start leaves it off.
            if (deviceStarted)
                RestartFrameRecievedTimer();

            return deviceStarted;
        }

        /// <summary>
        /// Maps each supported device type to its class. Any other value gives null, which callers
        /// treat as unsupported.
        /// </summary>
        private static Type GetDeviceTypeClass(CaptureDeviceType deviceType)
        {
            Type type;
            switch (deviceType)
            {
                case CaptureDeviceType.LoopBackTest:
                    type = typeof(LoopbackTimeTestDevice);
                    break;
                case CaptureDeviceType.Sensoray:
                    type = typeof(SensorayDevice);
                    break;
                case CaptureDeviceType.XI100DUSB:
                    type = typeof(DirectShowUsbDevice);
                    break;
                default:
                    type = null;
                    break;
            }
            return type;
        }

        public bool DoesDeviceSupportVideoCapture(CaptureDeviceType deviceType)
        {
            var deviceClassType = GetDeviceTypeClass(deviceType);
            // IsAssignableFrom returns false for null, so an unmapped device type reports no video
            // support.
            return typeof(IImageCaptureDeviceVideoRecording).IsAssignableFrom(deviceClassType);
        }

        public string StartVideoCapture()
        {
            lock (ImageCaptureLock)
            {
                if (_captureDevice == null)
                {
                    return null;
                }

                if (!(_captureDevice is IImageCaptureDeviceVideoRecording vrDevice))
                {
                    EventRaised(null, new ImageCaptureEventRaisedArgs(CommandType.ExceptionMessage, "Device does not support video recording"));
                    return null;
                }

                // An ongoing recording is stopped first, which sends its file to the client before
                // the new one begins.
                if (vrDevice.IsRecording)
                {
                    StopVideoCapture();
                }

                // The base name is the local time as yyyyMMddHHmmss, an underscore and a lowercase
                // GUID. It is passed without an extension, while the log line shows it with .mp4.
                var recordingFileName = $"{DateTime.Now:yyyyMMddHHmmss}_{Guid.NewGuid().ToString().ToLower()}";

                _logger.Info("Starting video recording to file {0}.mp4", recordingFileName);
                var success = vrDevice.StartRecording(recordingFileName);

                if (success)
                {
                    // The client receives the base name. Null means no device, no video support or
                    // a failed start.
                    return recordingFileName;
                }

                _logger.Warn("Unable to start video recording");
            }

            return null;
        }

        public void StopVideoCapture()
        {
            lock (ImageCaptureLock)
            {
                if (_captureDevice == null)
                {
                    return;
                }

                if (!(_captureDevice is IImageCaptureDeviceVideoRecording vrDevice))
                {
                    EventRaised(null, new ImageCaptureEventRaisedArgs(CommandType.ExceptionMessage, "Device does not support video recording"));
                    return;
                }

                _logger.Info("Stopping video recording...");

                if (!vrDevice.IsRecording)
                {
                    _logger.Warn("Video recording cannot be stopped as it is not running");
                    return;
                }

                var mp4FileToSend = vrDevice.StopRecording();

                _logger.Info("Stopped video recording");

                // The whole recording is read into memory and sent with the RecordingStopped
                // event, which also re-arms the watchdog.
                EventRaised(null, new ImageCaptureEventRaisedArgs(CommandType.RecordingStopped, Path.GetFileName(mp4FileToSend), File.ReadAllBytes(mp4FileToSend)));

                // With StoreMediaLocally on, the file stays on disk. Otherwise it is deleted after
                // sending, and a failed delete is ignored.
                if (Settings.StoreMediaLocally)
                    return;

                try
                {
                    File.Delete(mp4FileToSend);
                }
                catch
                {
                    // Ignore.
                }
            }
        }

        /// <summary>
        /// Watchdog handler, run on a timer thread when five seconds pass without a re-arming
        /// event. It stops the device but keeps the client, then checks up to ten times, one second
        /// apart, for the USB device before starting it again.
        /// </summary>
        void OnFrameRecievedElapsed(object state, ElapsedEventArgs elapsedEventArgs)
        {
            lock (ImageCaptureLock)
            {
                _logger.Info<CaptureDeviceType?, double>("Restarting {0} device due to no frames received within {1} seconds", _currentDeviceType, _frameRecievedTimer.Interval / 1000.0);

                // Null once a stop has already cleared the device, so there is nothing to restart.
                if (_currentDeviceType == null)
                {
                    _logger.Warn("Cannot restart as device type is null");
                    return;
                }

                var deviceType = _currentDeviceType.Value;

                StopDevice(false);

                // Stop's flag ends the loop early. The lock is held throughout, so other
                // operations can wait around ten seconds.
                for (var i = 0; i < 10 && !_clientStopRequested; i++)
                {
                    if (UsbDeviceHelper.IsDeviceConnected(deviceType, _captureDeviceUsbName))
                    {
                        _logger.Info("Device {0} found - restarting", deviceType.ToString());
                        StartDevice(deviceType, _clientApiVersion, _maxFramesPerSecond);
                        break;
                    }

                    _logger.Info<string, int>("Device {0} not found - trying again in 1 second (attempt {1}/10)",
                        deviceType.ToString(),
                        i + 1);
                    System.Threading.Thread.Sleep(1000);

                    // After the tenth check fails (i = 9) the device is started anyway, so the
                    // service still attempts a restart when the device was not found.
                    if (i == 9)
                    {
                        // If we're on our final attempt and device is not connected, just re-initialize.
                        StartDevice(deviceType, _clientApiVersion, _maxFramesPerSecond);
                    }
                }
            }
        }

        /// <summary>
        /// Relays every device event, and every message the service raises itself (sender null,
        /// logged as instance -1), to the client's callback channel. It takes no lock of its own.
        /// </summary>
        void EventRaised(object sender, ImageCaptureEventRaisedArgs e)
        {
            var instanceNumber = sender is IImageCaptureDevice device
                ? device.CaptureDeviceInstanceNumber
                : -1;

            // Preview frames, clicks, scope connected and recording stopped re-arm the watchdog.
            // Any other command stops it until one of those arrives, even when no client is
            // connected.
            var restartTimer = !(e.Command == CommandType.SingleClick ||
                                 e.Command == CommandType.PreviewStreamImage ||
                                 e.Command == CommandType.ScopeConnectedMessage ||
                                 e.Command == CommandType.DoubleClick ||
                                 e.Command == CommandType.RecordingStopped);

            if (restartTimer && _frameRecievedTimer.Enabled)
                _frameRecievedTimer.Stop();

            // Read once, as Stop may clear _client on another thread.
            var client = _client;
            if (client != null)
            {
                _logger.Trace<int, CommandType, string>("EventRaised from capture {0} ({1}{2})", instanceNumber, e.Command, string.IsNullOrWhiteSpace(e.Message) ? "" : ", \"" + e.Message + "\"");

                if (!restartTimer)
                {
                    RestartFrameRecievedTimer();
                }

                // Consecutive preview frames are counted rather than logged: the first frame after
                // another command gets a full log line. Each time the count reaches 500 it logs
                // once and restarts at zero; the count is not cleared between runs.
                if (_previousCommand == CommandType.PreviewStreamImage && e.Command == CommandType.PreviewStreamImage)
                {
                    _currentFrameCount++;
                    if (_currentFrameCount == 500)
                    {
                        _currentFrameCount = 0;
                        _logger.Info("Received 500 frames");
                    }
                }
                else
                {
                    _logger.Info<CommandType, string, string>("Sending ImageServiceMessage of cmd={0}, mes=\"{1}\", imageData={2}", e.Command, (e.Message ?? string.Empty).Trim(), e.ImageData != null && e.ImageData.Length > 0 ? "true" : "false");
                }

                _previousCommand = e.Command;

                try
                {
                    client.ImageServiceMessage(new ImageCaptureEvent
                    {
                        Command = e.Command,
                        Message = e.Message,
                        ImageData = e.ImageData
                    });
                }
                catch (Exception ex)
                {
                    _logger.Fatal(ex, "Failed sending message to client");
                    // The session is dropped on a separate task and handed the client that failed,
                    // so BailOut can tell whether a newer client started in the meantime.
                    System.Threading.Tasks.Task.Factory.StartNew(() => BailOut(client));
                }
            }
            else
            {
                _logger.Trace<int, CommandType, string>("EventRaised from capture {0} ({1}{2}) but client is null", instanceNumber, e.Command, string.IsNullOrWhiteSpace(e.Message) ? "" : ", \"" + e.Message + "\"");
            }
        }

        /// <summary>
        /// Stopping before Start makes the countdown begin again from the full five seconds.
        /// </summary>
        void RestartFrameRecievedTimer()
        {
            if (_frameRecievedTimer.Enabled)
                _frameRecievedTimer.Stop();

            _frameRecievedTimer.Start();
        }

        void BailOut(IPushImageDataCallback client)
        {
            lock (ImageCaptureLock)
            {
                // A client that has started since the failed send keeps its session.
                if (_client != client)
                    return;
                _client = null;
                Stop();
            }
        }

        /// <summary>
        /// Ends the device, clears the client and releases the power-saving request. StartInternal
        /// and BailOut reuse it as well as clients.
        /// </summary>
        public bool Stop()
        {
            _clientStopRequested = true;

            lock (ImageCaptureLock)
            {
                _logger.Info("Stop called with{0} connected client", _client != null ? "" : "out");
                // Reset once the lock is held, so the flag only affects a retry loop that was
                // already running when Stop was called.
                _clientStopRequested = false;

                var success = StopDevice(true);

                SuspendPowerSaving(false);

                return success;
            }
        }

        /// <summary>
        /// The watchdog passes false so events from the restarted device still reach the same
        /// client. The handler is removed before the device stops, so its closing events are not
        /// relayed. The device and its type are cleared in finally even when stopping throws.
        /// </summary>
        bool StopDevice(bool destroyClientReference)
        {
            try
            {
                if (_frameRecievedTimer.Enabled)
                    _frameRecievedTimer.Stop();

                if (_captureDevice != null)
                {
                    _logger.Info("Shutting down instance: {0}", _captureDevice.CaptureDeviceInstanceNumber);

                    _captureDevice.OnEventRaised -= EventRaised;
                    _captureDevice.Stop();
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to stop capture");
                EventRaised(null, new ImageCaptureEventRaisedArgs(CommandType.ExceptionMessage, ex.Message));
                return false;
            }
            finally
            {
                _captureDevice = null;
                _currentDeviceType = null;

                if (destroyClientReference)
                    _client = null;
            }
        }

        public DateTime Ping()
        {
            _logger.Info("Client ping");
            return DateTime.UtcNow;
        }


        public void ForceServiceRestart()
        {
            _logger.Info("Forcefully killing own process due to user request.");
            // Ends the process immediately, without Stop or the service's normal shutdown.
            Environment.Exit(99);
        }

        public void TriggerClick()
        {
            lock (ImageCaptureLock)
            {
                if (_captureDevice == null)
                {
                    return;
                }

                // Only devices with a mock trigger can fake clicks; other devices make the client
                // receive an error event instead.
                if (!(_captureDevice is IImageCaptureDeviceMockTrigger casted))
                {
                    EventRaised(null, new ImageCaptureEventRaisedArgs(CommandType.ExceptionMessage, "Device does not support faking trigger events"));
                    return;
                }

                _logger.Info("Fake trigger click requested");
                casted.TriggerClick();
            }
        }

        public int ApiVersion()
        {
            return 21;
        }

        public int GetLiveServiceInstanceId()
        {
            try
            {
                // Any exception while reading or converting the stored value gives -1.
                return Convert.ToInt32(PersistedConfig.Get(PersistedConfig.LiveServiceInstanceId));
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public void SetLiveServiceInstanceIdAndToken(int id, Guid token)
        {
            PersistedConfig.InsertOrUpdate(PersistedConfig.LiveServiceInstanceId, id);
            PersistedConfig.InsertOrUpdate(PersistedConfig.LiveServiceInstanceToken, token);
        }

        public void SetWebEndpointBaseUrl(EMSInstanceName instance, string url)
        {
            // Keeps one stored entry per instance, keyed by WebEndpointUrl_ followed by the enum
            // value's name.
            PersistedConfig.InsertOrUpdate($"WebEndpointUrl_{instance}", url);
        }
    }
}
