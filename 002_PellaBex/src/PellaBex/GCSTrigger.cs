/*
 * Watches a trigger input on one of two capture devices and turns its changes into .NET events.
 * The constructor picks the device, either the one requested or by probing for the Sensoray DLL
 * and board first and the Magewell HID device second. It then fills StaticDeviceInformation and
 * starts a BackgroundWorker with the DoWork handler for that device. The handler polls the input
 * in a loop; for the Magewell device it also drains SendToMagewellDeviceQueue and parses UART
 * frames. Every result goes out through ReportProgress, and Poll_ProgressChanged sorts the
 * payloads by type into triggered, a stored temperature or updatedData.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PellaBex
{
    /// <summary>
    /// GCS Trigger Class.
    /// 
    /// Supports Magewell XI100D SDI adaptor or Sensoray 2253
    /// </summary>
    public class GCSTrigger
    {
        /// <summary>
        /// Initialize the Trigger Class, auto detecting the device and triggering on the falling edge.
        /// </summary>
        public GCSTrigger() : this(TriggerDeviceType.AutoDetect, TriggerEdgeType.FallingEdge)
        {   }

        /// <summary>
        /// Initlaize the Trigger Class
        /// </summary>
        /// <param name="triggerDeviceType">Specify which trigger device is used</param>
        /// <param name="triggerEdgeType">Specify the trigger edge the GCS must wait/recognize</param>
        public GCSTrigger(TriggerDeviceType triggerDeviceType, TriggerEdgeType triggerEdgeType) 
        {
            // deviceInformation starts as the empty StaticDeviceInformation so it is set even when
            // detection fails; it is assigned again below once the device details are filled in.
            deviceInformation = StaticDeviceInformation;
            _triggerEdgeType = triggerEdgeType;

            // AutoDetectDevice creates S2253 or usbSDI as a side effect, so after either branch
            // the field for the chosen device exists before the checks below use it.
            if (triggerDeviceType == TriggerDeviceType.AutoDetect)
                DeviceType = AutoDetectDevice();
            else
            {
                // look for device specified
                DeviceType = triggerDeviceType;
                if (DeviceType == TriggerDeviceType.DLL2253)
                {
                    S2253 = new Sensoray2253();
                }
                else if (DeviceType == TriggerDeviceType.XI100D_SDI)
                {
                    usbSDI = new MagewellSDI();
                }
            }


            // When the requested or detected device reports not connected, DeviceType drops to
            // NotDetected and the constructor returns without starting the poll, so IsConnected
            // stays false.
            if(DeviceType != TriggerDeviceType.NotDetected)
            {
                if (DeviceType == TriggerDeviceType.DLL2253)
                {
                    if (S2253.IsConnected)
                    {
                        StaticDeviceInformation.VideoDeviceName = "Sensoray 2253";
                        StaticDeviceInformation.DirectShowVideoStreamName = "Sensoray 2253 Capture A";
                        StaticDeviceInformation.FactorySerialNumber = S2253.BoardSerial;
                        // Convert.ToInt32 throws FormatException if the board serial string is not
                        // a plain integer, so such a board makes construction fail here.
                        StaticDeviceInformation.DeviceSerial = Convert.ToInt32(S2253.BoardSerial);
                        StaticDeviceInformation.FirmwareVersion = S2253.S2253_FirmwareVersion;

                        deviceInformation = StaticDeviceInformation;

                        // Only one DoWork handler is attached, chosen by device type; the worker
                        // itself is started further down.
                        bgwPoll.DoWork += DoWorkS2253;
                    }
                    else
                    {
                        DeviceType = TriggerDeviceType.NotDetected;
                        return;
                    }
                }
                else if (DeviceType == TriggerDeviceType.XI100D_SDI)
                {
                    if (usbSDI.IsConnected)
                    {
                        // For the Magewell device the whole information record built in the
                        // MagewellSDI constructor replaces the static one.
                        StaticDeviceInformation = usbSDI.USBSDI_DeviceInformation;
                        deviceInformation = StaticDeviceInformation;

                        bgwPoll.DoWork += DoWorkMagewellSDI;
                    }
                    else
                    {
                        DeviceType = TriggerDeviceType.NotDetected;
                        return;
                    }
                }
            }
            
                
            // Reached only with a connected device, because both not-connected paths above return
            // first.
            if(DeviceType == TriggerDeviceType.DLL2253 || DeviceType == TriggerDeviceType.XI100D_SDI)
            {
                // start polling; for device connections, let's poll every moment the device is plugged in.
                // polling happens in a background thread
                bgwPoll.WorkerReportsProgress = true;
                bgwPoll.WorkerSupportsCancellation = true;
                // ProgressChanged runs on the synchronization context captured when RunWorkerAsync
                // is called, so when the object is created on a UI thread the events fire on that
                // thread rather than on the polling thread.
                bgwPoll.ProgressChanged += Poll_ProgressChanged;
                bgwPoll.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Probes in a fixed order. The Sensoray board counts only if either mid2253 DLL sits next
        /// to the executing assembly and the board reports connected; otherwise a MagewellSDI is
        /// created and tested. With neither, the stream name gets the no-device text and
        /// NotDetected is returned.
        /// </summary>
        private TriggerDeviceType AutoDetectDevice()
        {
            // First, look for Sensoray - mid2253.dll
            string dllLocation = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), @"mid2253.dll");
            string dll64Location = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), @"mid2253_x64.dll");
            if (File.Exists(dllLocation) || File.Exists(dll64Location))
            {
                S2253 = new Sensoray2253();
                if (S2253.IsConnected)
                {
                    return TriggerDeviceType.DLL2253;
                }
            }
            // Then, look for SDI MAGEWELL

            usbSDI = new MagewellSDI();
            if (usbSDI.IsConnected)
            {
                return TriggerDeviceType.XI100D_SDI;
            }

            StaticDeviceInformation.DirectShowVideoStreamName = "No device detected";
            return TriggerDeviceType.NotDetected;
        }

        /// <summary>
        /// Returns true if the class is connected to a device
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Reflects the live connection of the chosen device, so it can turn false after
                // construction if the device is unplugged.
                if (DeviceType == TriggerDeviceType.DLL2253)
                    return S2253.IsConnected;
                else if (DeviceType == TriggerDeviceType.XI100D_SDI)
                    return usbSDI.IsConnected;
                else
                    return false;
            }
        }

        /// <summary>
        /// Delegate used with the Triggered event
        /// </summary>
        /// <param name="e">TriggerArgs holding the GPIO and the edge type</param>
        public delegate void triggeredHandler(TriggerArgs e);

        /// <summary>
        /// Event triggered upon a trigger edge on the device GPIO
        /// </summary>
        public event triggeredHandler triggered;

        /// <summary>
        /// Delegate used with the updateData event
        /// </summary>
        /// <param name="e">Data received from the device, e.g. text</param>
        public delegate void updateDataHandler(Object e);

        /// <summary>
        /// Event triggered with other data received from the device, act as an update event for the UI
        /// </summary>
        public event updateDataHandler updatedData;
        
        /// <summary>
        /// Enum that is public where one can use to initialize the class with (optional)
        /// </summary>
        public TriggerDeviceType DeviceType;

        /// <summary>
        /// Use this class to poll for various device information.
        /// </summary>
        public DeviceInformation deviceInformation;
        /// <summary>
        /// Filled in place for the Sensoray board and replaced by the device's own record for the
        /// Magewell device.
        /// </summary>
        public DeviceInformation StaticDeviceInformation = new DeviceInformation();

        /// <summary>
        /// Does nothing; the class starts polling upon instance creation.
        /// </summary>
        public void Start()
        {   }

        /// <summary>
        /// Use this to stop polling the specified trigger device.
        /// </summary>
        public void Stop()
        {
            // Cancellation is only requested; the polling loop sees CancellationPending on its
            // next pass, about one sleep interval later.
            if(DeviceType == TriggerDeviceType.DLL2253)
            {
                bgwPoll.CancelAsync();
                S2253.Disconnect();
            }
            else if (DeviceType == TriggerDeviceType.XI100D_SDI)
            {
                // The LED-off command goes through the queue like every other Magewell write. The
                // 10 ms pause gives the polling loop a pass to send it before cancellation ends
                // the loop, and the loop also switches all LEDs off directly on exit.
                LEDSignal off = new LEDSignal(LED_Colour.All, LED_State.OFF);
                LEDControl(off);
                System.Threading.Thread.Sleep(10);

                bgwPoll.CancelAsync();              

                usbSDI.CloseUART();
                
            }
        }

        /// <summary>
        /// Drained by the Magewell polling loop; all device writes go through it to keep HID access
        /// on one thread.
        /// </summary>
        private ConcurrentQueue<Object> SendToMagewellDeviceQueue = new ConcurrentQueue<Object>();

        /// <summary>
        /// Messages are only queued, and only for the Magewell device; on the Sensoray board they
        /// are dropped. The polling loop sends a string as its ASCII bytes over the UART.
        /// </summary>
        private void SerialWrite(string message)
        {
            if (DeviceType == TriggerDeviceType.XI100D_SDI)
            {
                SendToMagewellDeviceQueue.Enqueue(message);
            }
        }

        private Sensoray2253 S2253;
        private MagewellSDI usbSDI;

        /// <summary>
        /// Sensoray results carry only SignalLocked; Magewell results also carry size, frame rate
        /// and temperature. Returns null when no device was detected.
        /// </summary>
        public ActiveStatus GetVideoSignalStatus()
        {
            //we can use this to calculate 'framerate' and certain other things (active/disconnected)
            if (DeviceType == TriggerDeviceType.DLL2253)
            {
                var x = new ActiveStatus();
                x.SignalLocked = S2253.IsVideoLocked;
                return x;
            }
            else if (DeviceType == TriggerDeviceType.XI100D_SDI)
            {
                return usbSDI.UpdateActiveStatus();
            }
            return null;
        }

        /// <summary>
        /// Builds the flash configuration record and writes it to the Magewell reserved flash area,
        /// with the shipped date set to the current time. Does nothing on the Sensoray board.
        /// </summary>
        private void SetSerialNumber(int serialNumber, bool updateShippedDate, bool enableUART, bool daughterBoardPresent, Version videoBoardVersion, Version daughterBoardVersion)
        {

            if (DeviceType == TriggerDeviceType.XI100D_SDI)
            {
                MagewellSDI.MagewellSDI_FlashConfigData data = new MagewellSDI.MagewellSDI_FlashConfigData();
                data.SerialNumber = serialNumber;
                data.ShippedDate = DateTime.Now;
                data.EnableUART = enableUART;
                data.DaughterBoardPresent = daughterBoardPresent;
                data.VideoBoardVersion = videoBoardVersion;
                data.DaughterBoardVersion = daughterBoardVersion;

                usbSDI.WriteToFlash(data.ToByteArray());
            }

        }

        /// <summary>
        /// LED changes are queued rather than written so that HID writes stay on the polling
        /// thread.
        /// </summary>
        private void LEDControl(LEDSignal signal)
        {
            if (DeviceType == TriggerDeviceType.XI100D_SDI)
            {
                SendToMagewellDeviceQueue.Enqueue(signal);
            }
        }

        /// <summary>
        /// Decodes GenericText payloads in the Magewell loop.
        /// </summary>
        System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();

        #region Sensoray

        /// <summary>
        /// Software debounce for the single Sensoray input. The level is sampled every
        /// debounceLoopMilliseconds, and a change is accepted only when more than twice that
        /// interval has passed since the last accepted change. With 10 ms, a flip 15 ms after the
        /// previous edge is ignored and checked again on later passes, while one after 25 ms is
        /// reported.
        /// </summary>
        private void DoWorkS2253(object sender, DoWorkEventArgs e)
        {
            DateTime ct = DateTime.Now;
            bool checkEdge = S2253.GetGPIOInput();
            while (!bgwPoll.CancellationPending)
            {
                var read = S2253.GetGPIOInput();

                if (read != checkEdge)
                {
                    // read differs from checkEdge and both are bool, so toggling checkEdge sets it
                    // to the level just read.
                    if ((DateTime.Now - ct).TotalMilliseconds > debounceLoopMilliseconds * 2)
                    {
                        checkEdge = !checkEdge;
                        ct = DateTime.Now;
                        TriggerArgs data = new TriggerArgs();
                        data.gpio = GPIO.GPIO1;
                        // The edge direction comes from the new level: true means a rising edge.
                        if (checkEdge)
                            data.EdgeType = TriggerEdgeType.RisingEdge;
                        else
                            data.EdgeType = TriggerEdgeType.FallingEdge;
                        // invokes Poll_ProgressChanged
                        bgwPoll.ReportProgress(0, data);
                    }
                }
                Thread.Sleep(debounceLoopMilliseconds);
            }


        }
        #endregion

        /// <summary>
        /// Sleep interval of both polling loops; the Sensoray loop also uses it as its debounce
        /// unit.
        /// </summary>
        int debounceLoopMilliseconds = 10;

        #region USB SDI
        /// <summary>
        /// Magewell poll loop on the worker thread. Each pass sends all queued writes, compares the
        /// two GPIO bits with their last values on boards whose video board version is above 1.0,
        /// then, if the flash config enables the UART, reads one buffer of serial bytes and
        /// dispatches a framed report. On cancellation it leaves the loop and switches all LEDs
        /// off.
        /// </summary>
        private void DoWorkMagewellSDI(object sender, DoWorkEventArgs e)
        {   
            bool read; bool checkEdge = false;

            bool val1, val2;
            val1 = false; val2 = false;

            // The starting levels are captured before the loop, so the first pass reports only
            // real changes.
            if (usbSDI.manufactureData.VideoBoardVersion > new Version(1, 0))
            {
                var x = usbSDI.GetGPIOStatus();
                // Bit 0 is the first input and bit 1 the second; for example, status 0x02 gives
                // read false and val1 true.
                read = (x & 0x1) != 0;
                checkEdge = read;
                val1 =  (x & 0x2) != 0;
            }
            
            // The first UART message is the three control bytes StartOfString, PCtoICD and
            // EndOfString. It is sent directly because the loop has not started draining the
            // queue.
            usbSDI.ProcessWorkQueueItem(new MagewellSDI.MagewellSDI_ControlByte[] { MagewellSDI.MagewellSDI_ControlByte.StartOfString, MagewellSDI.MagewellSDI_ControlByte.PCtoICD, MagewellSDI.MagewellSDI_ControlByte.EndOfString });

            while (!bgwPoll.CancellationPending)
            {
                // Queued items are sent one at a time with a 5 ms gap; items queued while draining
                // are sent in the same pass.
                while (!SendToMagewellDeviceQueue.IsEmpty)
                {
                    object item;
                    SendToMagewellDeviceQueue.TryDequeue(out item);
                    // The result is not acted on, and a failed write is not retried.
                    bool success = usbSDI.ProcessWorkQueueItem(item).GetType() == typeof(bool);                  
                    Thread.Sleep(5);
                }

                if (usbSDI.manufactureData.VideoBoardVersion > new Version(1, 0))
                {
                    var x = usbSDI.GetGPIOStatus();
                    read = (x & 0x1) != 0;
                    val2 = (x & 0x2) != 0;

                    // 0xFF is what GetGPIOStatus returns when the input report fails, so that pass
                    // leaves the stored levels unchanged.
                    if (x != 0xFF)
                    {
                        // There is no debounce here, unlike the Sensoray loop: every level
                        // difference seen between passes is reported and becomes the new
                        // reference.
                        if (read != checkEdge)
                        {
                            TriggerArgs data = new TriggerArgs();
                            data.gpio = GPIO.GPIO1;
                            if (read)
                                data.EdgeType = TriggerEdgeType.RisingEdge;
                            else
                                data.EdgeType = TriggerEdgeType.FallingEdge;
                            // invokes Poll_ProgressChanged
                            bgwPoll.ReportProgress(0, data);
                            checkEdge = read;
                        }
                        if (val2 != val1)
                        {
                            // The second input line is reported as GPIO2.
                            TriggerArgs data = new TriggerArgs();
                            data.gpio = GPIO.GPIO2;
                            if (val2)
                                data.EdgeType = TriggerEdgeType.RisingEdge;
                            else
                                data.EdgeType = TriggerEdgeType.FallingEdge;
                            // invokes Poll_ProgressChanged
                            bgwPoll.ReportProgress(0, data);
                            val1 = val2;
                        }
                    }
                }

                if (usbSDI.manufactureData.EnableUART)
                {
                    var readBytes = usbSDI.ReadSerialBytes();

                    // A frame must be longer than three bytes, start with StartOfString and end
                    // with EndOfString, and byte 2 selects the report type. Each read is treated
                    // as one whole frame, and reads that do not match are dropped.
                    if (readBytes.Length > 3 && readBytes[0] == (byte)MagewellSDI.MagewellSDI_ControlByte.StartOfString && 
                        readBytes[readBytes.Length - 1] == (byte)MagewellSDI.MagewellSDI_ControlByte.EndOfString)
                    {

                        byte routingByte = readBytes[2];

                        switch (routingByte)
                        {
                            case (byte)MagewellSDI.MagewellSDI_ControlByte.rep_SwitchStatus:
                                TriggerArgs data = new TriggerArgs();

                                // Bytes 3 and 4 are cast straight to GPIO and TriggerEdgeType, so
                                // the device's values must match those enum values.
                                data.gpio = (GPIO)readBytes[3];
                                data.EdgeType = (TriggerEdgeType)readBytes[4];

                                bgwPoll.ReportProgress(0, data);
                                break;
                            case (byte)MagewellSDI.MagewellSDI_ControlByte.rep_Temp:
                                // The array is pinned so its address stays fixed while
                                // PtrToStructure copies the leading bytes into the report struct,
                                // whose byte-sized fields put Temperature at offset 3. The handle
                                // is freed right after.
                                GCHandle handle1 = GCHandle.Alloc(readBytes, GCHandleType.Pinned);
                                var testObject = (MagewellSDI.MagewellSDI_UARTTemperatureReport)Marshal.PtrToStructure(
                                     handle1.AddrOfPinnedObject(), typeof(MagewellSDI.MagewellSDI_UARTTemperatureReport));
                                handle1.Free();

                                var temp = new TriggerArgs_Temp();
                                temp.Temperature = Convert.ToInt32(testObject.Temperature);

                                // Sent through ReportProgress so that Poll_ProgressChanged stores
                                // the value on usbSDI.
                                bgwPoll.ReportProgress(0, temp);
                                break;
                            case (byte)MagewellSDI.MagewellSDI_ControlByte.GenericText:
                                //raw data. We have to pass this back through to the user in a clear and concise way, so we can't accumulate too much it seems
                                string readStr = ascii.GetString(readBytes, 3, readBytes.Length - 4);
                                // readStr holds the bytes from index 3 up to but not including the
                                // end marker; an 8-byte frame yields the 4 characters at indices 3
                                // to 6.
                                bgwPoll.ReportProgress(0, readStr);
                                break;
                            default:
                                break;
                        }

                    }
                }

                // Also limits how often each pass issues HID reads.
                Thread.Sleep(debounceLoopMilliseconds);
            }
            // Runs on the worker thread after the loop ends, directly rather than through the
            // queue.
            usbSDI.SetLEDState(new LEDSignal(LED_Colour.All, LED_State.OFF));
        }
        #endregion

        // For both Sensoray and USB SDI versions
        private void Poll_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Payloads are routed by exact runtime type: TriggerArgs to triggered,
            // TriggerArgs_Temp to the stored Magewell temperature, and anything else, such as
            // GenericText strings, to updatedData.
            Type eU = e.UserState.GetType();
            if(eU == typeof(TriggerArgs))
            {
                var temporary = (TriggerArgs)e.UserState;
                // Edges are filtered here, not in the loops. With FallingEdge configured, the
                // loops report rising edges but they are dropped here, while Both passes every
                // edge. Nothing is raised when no handler is attached.
                if (triggered != null && (temporary.EdgeType == _triggerEdgeType || _triggerEdgeType == TriggerEdgeType.Both))
                    triggered(temporary);
            }
            else if(eU == typeof(TriggerArgs_Temp))
            {
                // UpdateActiveStatus returns this value for version 1.0 video boards, which skip
                // the sensor read.
                usbSDI.SDI_V1_TempReading = ((TriggerArgs_Temp) e.UserState).Temperature;
            }
            else
            {
                updatedData?.Invoke(e.UserState);
            }
        }

        TriggerEdgeType _triggerEdgeType; 

        /// <summary>
        /// Created per instance and started only in the constructor, so after Stop a new GCSTrigger
        /// is needed to poll again.
        /// </summary>
        BackgroundWorker bgwPoll = new BackgroundWorker();
    }
}
