/*
 * Drives a Sensoray 2253 capture board through the native mid2253 library. Every wrapper checks
 * Environment.Is64BitProcess on each call and routes to the matching import from mid2253.dll or
 * mid2253_x64.dll, which export the same entry point names. The constructor opens the devices and,
 * only if at least one is counted, marks the object connected, pushes a fixed default
 * configuration and reads version data. Later calls address the board in BoardToUse, often
 * applying a setting to both streams 0 and 1. Native return codes are ignored except for GPIO
 * input reads, which drive IsConnected.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace PellaBex
{
    /// <summary>
    /// An instance keeps only the board index, the last GPIO status code, the firmware version and
    /// a connection flag. Every other property is read from or written to the board on each access
    /// rather than cached.
    /// </summary>
    public class Sensoray2253
    {
        // DLL functions
        [DllImport("mid2253.dll", EntryPoint = "S2253_Open")]
        private static extern void S2253_Open(int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_Close")]
        private static extern void S2253_Close(int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetStreamWindow")]
        private static extern void S2253_SetStreamWindow(IntPtr Hwnd, int devid, int strmidx);

        [DllImport("mid2253.dll", EntryPoint = "S2253_RepaintWindow")]
        private static extern void S2253_RepaintWindow(IntPtr hdc, int devid, int strmidx);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetNumDevices")]
        private static extern int S2253_GetNumDevices(ref int pNumbDevices);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetSerialNumber")]
        private static extern int S2253_GetSerialNumber(ref int pSerialNumber, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetGpioInput")]
        private static extern int S2253_GetGpioInput(ref int pGPIOInput, int DeviceID);

        /// <summary>
        /// Internal rather than private, so other code in the assembly calls it directly and must
        /// choose between this and the _x64 import itself. No method in this class calls either of
        /// them.
        /// </summary>
        [DllImport("mid2253.dll", EntryPoint = "S2253_WaitGpioInput")]
        internal static extern int S2253_WaitGpioInput(string WaitType, int TimeOut, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetImageSize")]
        private static extern int S2253_GetImageSize(ref int width, ref int height, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_StartPreview")]
        private static extern int S2253_StartPreview(int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_StartRecord")]
        private static extern int S2253_StartRecord(string filename, bool bUnicode, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetImageSize")]
        private static extern int S2253_SetImageSize(int width, int height, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetStreamType")]
        private static extern int S2253_GetStreamType(ref S2253_StreamType streamType, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetStreamType")]
        private static extern int S2253_SetStreamType(S2253_StreamType streamType, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetVidSys")]
        private static extern int S2253_SetVidSys(S2253_VideoSystem videoSystem, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_StopStream")]
        private static extern int S2253_StopStream(int DeviceID, int StreamNumber);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetAudioInput")]
        private static extern int S2253_SetAudioInput(S2253_AudioInput audioInput, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetRecordMode")]
        private static extern int S2253_SetRecordMode(S2253_RecordingMode recordingMode, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetInterpolateMode")]
        private static extern int S2253_SetInterpolateMode(S2253_InterpolateMode interpolateMode, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetInterpolateMode")]
        private static extern int S2253_GetInterpolateMode(ref S2253_InterpolateMode interpolateMode, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetBitrate")]
        private static extern int S2253_GetBitrate(ref int pBitrate, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetBitrate")]
        private static extern int S2253_SetBitrate(int bitRate, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetClock")]
        private static extern int S2253_SetClock(ref S2253_UserClock clk, int DeviceID);

        /// <summary>
        /// The OSD record goes by ref, so the marshaller lays the managed struct out as the native
        /// record, with its text copied inline.
        /// </summary>
        [DllImport("mid2253.dll", EntryPoint = "S2253_SetOsd")]
        private static extern int S2253_SetOsd(S2253_OSDType OSDType, ref S2253_OSD osd, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetGpioOutput")]
        private static extern int S2253_SetGpioOutput(int value, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetInputCrop")]
        private static extern int S2253_SetInputCrop(int left, int top, int width, int height, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetHVLock")]
        private static extern int S2253_GetHVLock(ref int hvLock, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetVidSys")]
        private static extern int S2253_GetVidSys(ref S2253_VideoSystem videoSystem, int DeviceID);
     
        [DllImport("mid2253.dll", EntryPoint = "S2253_EnableSnapshot")]
        private static extern int S2253_EnableSnapshot(Boolean enableSnapshot, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetIDR")]
        private static extern int S2253_SetIDR(S2253_IDRSetting idr, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetOutputMode")]
        private static extern int S2253_SetOutputMode(S2253_Output_Mode outputMode, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetOutputVGA")]
        private static extern int S2253_SetOutputVGA(bool enableVGA, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_SetPreviewType")]
        private static extern int S2253_SetPreviewType(S2253_PreviewType previewType, int DeviceID, int StreamIndex);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetVersions")]
        private static extern int S2253_GetVersions(ref S2253_VersionInfo versionInfo, int DeviceID);

        [DllImport("mid2253.dll", EntryPoint = "S2253_GetParam")]
        private static extern int S2253_GetParam(S2253_PARAM paramID, ref int param, int DeviceID, int StreamIndex);

        //// Set up same interface, but for 64 bit DLL builds
        //// we detect at run time if process is 64 bit (only expecting either 32 or 64 bit) and call "_x64" based functions instead

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_Open")]
        private static extern void S2253_Open_x64(int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_Close")]
        private static extern void S2253_Close_x64(int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetStreamWindow")]
        private static extern void S2253_SetStreamWindow_x64(IntPtr Hwnd, int devid, int strmidx);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_RepaintWindow")]
        private static extern void S2253_RepaintWindow_x64(IntPtr hdc, int devid, int strmidx);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetNumDevices")]
        private static extern int S2253_GetNumDevices_x64(ref int pNumbDevices);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetSerialNumber")]
        private static extern int S2253_GetSerialNumber_x64(ref int pSerialNumber, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetGpioInput")]
        private static extern int S2253_GetGpioInput_x64(ref int pGPIOInput, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_WaitGpioInput")]
        internal static extern int S2253_WaitGpioInput_x64(string WaitType, int TimeOut, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetImageSize")]
        private static extern int S2253_GetImageSize_x64(ref int width, ref int height, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_StartPreview")]
        private static extern int S2253_StartPreview_x64(int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_StartRecord")]
        private static extern int S2253_StartRecord_x64(string filename, bool bUnicode, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetImageSize")]
        private static extern int S2253_SetImageSize_x64(int width, int height, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetStreamType")]
        private static extern int S2253_SetStreamType_x64(S2253_StreamType streamType, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetStreamType")]
        private static extern int S2253_GetStreamType_x64(ref S2253_StreamType streamType, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetVidSys")]
        private static extern int S2253_SetVidSys_x64(S2253_VideoSystem videoSystem, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_StopStream")]
        private static extern int S2253_StopStream_x64(int DeviceID, int StreamNumber);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetAudioInput")]
        private static extern int S2253_SetAudioInput_x64(S2253_AudioInput audioInput, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetRecordMode")]
        private static extern int S2253_SetRecordMode_x64(S2253_RecordingMode recordingMode, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetInterpolateMode")]
        private static extern int S2253_SetInterpolateMode_x64(S2253_InterpolateMode interpolateMode, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetInterpolateMode")]
        private static extern int S2253_GetInterpolateMode_x64(ref S2253_InterpolateMode interpolateMode, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetBitrate")]
        private static extern int S2253_GetBitrate_x64(ref int pBitrate, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetBitrate")]
        private static extern int S2253_SetBitrate_x64(int bitRate, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetClock")]
        private static extern int S2253_SetClock_x64(ref S2253_UserClock clk, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetOsd")]
        private static extern int S2253_SetOsd_x64(S2253_OSDType OSDType, ref S2253_OSD osd, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetGpioOutput")]
        private static extern int S2253_SetGpioOutput_x64(int value, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetInputCrop")]
        private static extern int S2253_SetInputCrop_x64(int left, int top, int width, int height, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetHVLock")]
        private static extern int S2253_GetHVLock_x64(ref int hvLock, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetVidSys")]
        private static extern int S2253_GetVidSys_x64(ref S2253_VideoSystem videoSystem, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_EnableSnapshot")]
        private static extern int S2253_EnableSnapshot_x64(Boolean enableSnapshot, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetIDR")]
        private static extern int S2253_SetIDR_x64(S2253_IDRSetting idr, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetOutputMode")]
        private static extern int S2253_SetOutputMode_x64(S2253_Output_Mode outputMode, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetOutputVGA")]
        private static extern int S2253_SetOutputVGA_x64(bool enableVGA, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_SetPreviewType")]
        private static extern int S2253_SetPreviewType_x64(S2253_PreviewType previewType, int DeviceID, int StreamIndex);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetVersions")]
        private static extern int S2253_GetVersions_x64(ref S2253_VersionInfo versionInfo, int DeviceID);

        [DllImport("mid2253_x64.dll", EntryPoint = "S2253_GetParam")]
        private static extern int S2253_GetParam_x64(S2253_PARAM paramID, ref int param, int DeviceID, int StreamIndex);

        /// <summary>
        /// Index of the board that the wrappers address. Nothing assigns it, so it stays 0, the
        /// same value the constructor passes as a literal for the version and firmware queries.
        /// </summary>
        int BoardToUse;
        /// <summary>
        /// Status code from the most recent GPIO input read. GetGPIOInput compares each new code
        /// against it, so only a change of code is acted on. The constructor seeds it with the
        /// first read.
        /// </summary>
        int LastGetGPIOSuccess;
        /// <summary>
        /// Built in the constructor as major.minor.firmware.minor2. It stays null when no device is
        /// counted.
        /// </summary>
        internal Version S2253_FirmwareVersion;
        /// <summary>
        /// Set true by the constructor when at least one device is counted. GetGPIOInput sets it
        /// false when a read's status code changes to nonzero, and nothing in this class sets it
        /// back to true.
        /// </summary>
        public bool IsConnected;


        /// <summary>
        /// Opens with device id -1 before counting devices, then applies defaults through the same
        /// wrappers public callers use, so each default also honours the bitness switch.
        /// </summary>
        public Sensoray2253()
        {
            if (Environment.Is64BitProcess)
                S2253_Open_x64(-1);
            else
                S2253_Open(-1);

            // GetNumDevices returns -1 when the native call leaves the count unwritten. Both that
            // and a count of 0 skip all setup, leaving IsConnected false and the firmware version
            // null.
            if (GetNumDevices() >= 1)
            {
                IsConnected = true;

                // The board clock is set first, before any stream or OSD settings are sent.
                SetTime();
                EnableSnapshot(false);
                InterpolateMode = S2253_InterpolateMode.Off;
                // Assigning the empty string writes a text OSD record with empty text to both
                // channels through SetOSD.
                OSDText = string.Empty;
                SetIDR(S2253_IDRSetting.StartOfStream);
                // Output is 720x576 on both streams, and the input crop starts at x=8 with a
                // 704x576 rectangle.
                SetImageSize(720, 576);
                SetInputCrop(8, 0, 704, 576);
                SetOutputMode(S2253_Output_Mode.Output_Idle);
                SetPreviewType(S2253_PreviewType.Default);
                // Both streams default to UYVY. The calls are separate because SetStreamType takes
                // a single stream index.
                SetStreamType(S2253_StreamType.UYVY, 0);
                SetStreamType(S2253_StreamType.UYVY, 1);
                // Goes through the VideoSystem setter, which sends PAL (enum value 1) to the
                // board.
                VideoSystem = S2253_VideoSystem.PAL;

                // The version and firmware queries use device 0 and stream 0 as literals rather
                // than BoardToUse.
                S2253_VersionInfo versionInfo = new S2253_VersionInfo();
                if (Environment.Is64BitProcess)
                    S2253_GetVersions_x64(ref versionInfo, 0);
                else
                    S2253_GetVersions(ref versionInfo, 0);
                // dll_Version keeps major in bits 24-31, minor in bits 16-23 and minor2 in bits
                // 8-15, for example 0x01020304 gives major 1, minor 2 and minor2 3.
                UInt32 major = (versionInfo.dll_Version >> 24) & 0xFF;
                UInt32 minor = (versionInfo.dll_Version >> 16) & 0xFF;
                UInt32 minor2 = (versionInfo.dll_Version >> 8) & 0xFF;

                // Left at 0 if the parameter read does not write it, which gives a build number of
                // 0.
                int firmwareVersion = 0;
                if (Environment.Is64BitProcess)
                    S2253_GetParam_x64(S2253_PARAM.MID2253_PARAM_FIRMWARE, ref firmwareVersion, 0, 0);
                else
                    S2253_GetParam(S2253_PARAM.MID2253_PARAM_FIRMWARE, ref firmwareVersion, 0, 0);

                // The Version arguments run major, minor, build, revision, so firmware lands in
                // Build and minor2 in Revision. For example, dll_Version 0x01020304 with firmware
                // 57 gives 1.2.57.3. A negative firmware value would make the Version constructor
                // throw.
                S2253_FirmwareVersion = new Version((int)major, (int)minor, firmwareVersion, (int)minor2);	//MajorVersion.MinorVersion.Build.Revision

                // This first read only seeds LastGetGPIOSuccess, so that GetGPIOInput reacts to
                // later changes of status code. The state it returns is discarded.
                int state = 0;
                if (Environment.Is64BitProcess)
                    LastGetGPIOSuccess = S2253_GetGpioInput_x64(ref state, BoardToUse);
                else
                    LastGetGPIOSuccess = S2253_GetGpioInput(ref state, BoardToUse); // NB was checking return from this and closing if not 0-success, but 2253 occasionally returns 1 so now assume device ok and plan to discover if failure when actually reads state below.
            }
        }


        /// <summary>
        /// Queried from the board on every access and formatted as a decimal string. It reads "0"
        /// if the native call does not write the number.
        /// </summary>
        public string BoardSerial
        {
            get
            {
                return GetBoardSerial();
            }
        }

        /// <summary>
        /// Starts at -1 so a call that leaves the value unset reads as no device. The native status
        /// code is dropped.
        /// </summary>
        private int GetNumDevices()
        {
            int numOfDevices = -1;

            if (Environment.Is64BitProcess)
                S2253_GetNumDevices_x64(ref numOfDevices);
            else
                S2253_GetNumDevices(ref numOfDevices);

            return numOfDevices;
        }

        /// <summary>
        /// True only when the board reports exactly 1. The -1 seed makes an unwritten value count
        /// as unlocked. Both branches behave the same apart from the import they call.
        /// </summary>
        public Boolean IsVideoLocked
        {
            get
            {
                if (Environment.Is64BitProcess)
                {
                    int int64_hvLock = -1;
                    S2253_GetHVLock_x64(ref int64_hvLock, BoardToUse);
                    if (int64_hvLock == (int)1)
                        return true;
                    else
                        return false;
                }
                else
                {
                    int int32_hvLock = -1;
                    S2253_GetHVLock(ref int32_hvLock, BoardToUse);
                    if (int32_hvLock == (int)1)
                        return true;
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// Write-only. ON drives GPIO output value 1, and any other state drives 0.
        /// </summary>
        public LED_State LEDState
        {
            set { SetGPIOOutput(value); }
        }

        /// <summary>
        /// Write-only. Each assignment sends the text to both OSD channels with SetOSD's fixed
        /// layout.
        /// </summary>
        public string OSDText
        {
            set { SetOSD(value); }
        }

        /// <summary>
        /// Stream A is native stream index 0, and stream B below is index 1.
        /// </summary>
        public S2253_StreamType StreamType_StreamA
        {
            get { return GetStreamType(0); }
            set { SetStreamType(value, 0); }
        }

        public S2253_StreamType StreamType_StreamB
        {
            get { return GetStreamType(1); }
            set { SetStreamType(value, 1); }
        }

        /// <summary>
        /// Getter and setter pass BoardToUse as the stream argument of their helpers. Since it is
        /// 0, both act on stream 0.
        /// </summary>
        public int VideoBitrate
        {
            get { return GetVideoBitRate(BoardToUse); }
            set { SetVideoBitrate(value, BoardToUse); }
        }

        /// <summary>
        /// The enum values PAL=1 and NTSC=2 reach the native calls unchanged.
        /// </summary>
        public S2253_VideoSystem VideoSystem
        {
            get { return GetVideoSystem(); }               // obtains the current setting
            set { SetVideoSystem(value); }
        }


        /// <summary>
        /// Closes the board at BoardToUse but leaves IsConnected unchanged. The object keeps no
        /// closed flag, so later calls still go to the native library.
        /// </summary>
        public void Disconnect()
        {
            if (Environment.Is64BitProcess)
                S2253_Close_x64(BoardToUse);
            else
                S2253_Close(BoardToUse);
        }

        /// <summary>
        /// The crop rectangle is set per board, not per stream, unlike image size and stream type.
        /// </summary>
        public void SetInputCrop(int left, int top, int width, int height)
        {
            if (Environment.Is64BitProcess)
                S2253_SetInputCrop_x64(left, top, width, height, BoardToUse);
            else
                S2253_SetInputCrop(left, top, width, height, BoardToUse);
        }

        /// <summary>
        /// Sends whole seconds since the Unix epoch, measured from local time via DateTime.Now,
        /// with usec 0. Convert.ToUInt32 rounds the double and throws OverflowException if the
        /// count is outside uint range. The uint is then widened into the ulong sec field.
        /// </summary>
        private void SetTime()
        {
            DateTime unixEpoch = new DateTime(1970, 1, 1);  // 1-1-1970
            S2253_UserClock clk = new S2253_UserClock();
            clk.sec = Convert.ToUInt32((DateTime.Now - unixEpoch).TotalSeconds);
            clk.usec = 0;

            if (Environment.Is64BitProcess)
                S2253_SetClock_x64(ref clk, BoardToUse);
            else
                S2253_SetClock(ref clk, BoardToUse);
        }

        /// <summary>
        /// Binds the window handle to the stream before starting preview on that stream index of
        /// the current board.
        /// </summary>
        public void StartPreview(IntPtr Hwnd, int strmidx)
        {
            if (Environment.Is64BitProcess)
            {
                S2253_SetStreamWindow_x64(Hwnd, BoardToUse, strmidx);
                S2253_StartPreview_x64(BoardToUse, (int)strmidx);
            }
            else
            {
                S2253_SetStreamWindow(Hwnd, BoardToUse, strmidx);
                S2253_StartPreview(BoardToUse, (int)strmidx);
            }
        }

        /// <summary>
        /// Applies the same flag to streams 0 and 1.
        /// </summary>
        public void EnableSnapshot(bool enableSnapshot)
        {
            if (Environment.Is64BitProcess)
            {
                S2253_EnableSnapshot_x64(enableSnapshot, BoardToUse, 0);
                S2253_EnableSnapshot_x64(enableSnapshot, BoardToUse, 1);
            }
            else
            {
                S2253_EnableSnapshot(enableSnapshot, BoardToUse, 0);
                S2253_EnableSnapshot(enableSnapshot, BoardToUse, 1);
            }
        }


        /// <summary>
        /// Returns "0" when the native call leaves the number unwritten, because of the 0 seed.
        /// </summary>
        private string GetBoardSerial()
        {
            int serialNumber = 0;
            if (Environment.Is64BitProcess)
                S2253_GetSerialNumber_x64(ref serialNumber, BoardToUse);
            else
                S2253_GetSerialNumber(ref serialNumber, BoardToUse);

            return serialNumber.ToString();
        }

        /// <summary>
        /// Returns true only when the board reports state 1. State starts at -1, so a read that
        /// writes nothing returns false. A change of status code to nonzero clears IsConnected,
        /// while a change back to 0 only updates the stored code. For example, codes 0, 1, 1, 0
        /// clear IsConnected on the second read and never restore it.
        /// </summary>
        public bool GetGPIOInput()
        {
            int state = -1;
            int success;

            if (Environment.Is64BitProcess)
                success = S2253_GetGpioInput_x64(ref state, BoardToUse);
            else
                success = S2253_GetGpioInput(ref state, BoardToUse);

            // Detect device changing from connected to not connected and socket to immediately disconnect.
            if (success != LastGetGPIOSuccess)
            {
                if (success != 0)
                {
                    IsConnected = false;    // mark it here so next time around we'll do dissconnect, but meantime code can be aware this is lost.
                }
                // Stored on every change, so a run of identical nonzero codes acts only once.
                LastGetGPIOSuccess = success;
            }

            if (state == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Controls the state of the LED on the board.
        /// </summary>
        private void SetGPIOOutput(LED_State ledState)
        {
            if (Environment.Is64BitProcess)
            {
                if (ledState == LED_State.ON)
                    S2253_SetGpioOutput_x64(1, BoardToUse);
                else
                    S2253_SetGpioOutput_x64(0, BoardToUse);
            }
            else
            {
                if (ledState == LED_State.ON)
                    S2253_SetGpioOutput(1, BoardToUse);
                else
                    S2253_SetGpioOutput(0, BoardToUse);
            }
        }

        /// <summary>
        /// Board-wide rather than per stream.
        /// </summary>
        private void SetVideoSystem(S2253_VideoSystem videoSystem)
        {
            if (Environment.Is64BitProcess)
                S2253_SetVidSys_x64(videoSystem, BoardToUse);
            else
                S2253_SetVidSys(videoSystem, BoardToUse);
        }

        /// <summary>
        /// Seeded with 0, which is neither PAL nor NTSC, so an unwritten result comes back as an
        /// undefined enum value.
        /// </summary>
        private S2253_VideoSystem GetVideoSystem()
        {
            S2253_VideoSystem videoSystem = 0;
            if (Environment.Is64BitProcess)
                S2253_GetVidSys_x64(ref videoSystem, BoardToUse);
            else
                S2253_GetVidSys(ref videoSystem, BoardToUse);
            return videoSystem;

        }

        /// <summary>
        /// The device argument is the literal 0 and StreamID picks the stream. The result stays 0
        /// if the call writes nothing.
        /// </summary>
        private int GetVideoBitRate(int StreamID)
        {
            int result = 0;
            if (Environment.Is64BitProcess)
                S2253_GetBitrate_x64(ref result, 0, StreamID);   
            else
                S2253_GetBitrate(ref result, 0, StreamID);
            return result;
        }

        /// <summary>
        /// Unlike the getter, the device here comes from BoardToUse.
        /// </summary>
        private void SetVideoBitrate(int videoBitrate, int StreamID)
        {
            if (Environment.Is64BitProcess)
                S2253_SetBitrate_x64(videoBitrate, BoardToUse, StreamID);
            else
                S2253_SetBitrate(videoBitrate, BoardToUse, StreamID);
        }

        /// <summary>
        /// Sends the same IDR setting to streams 0 and 1.
        /// </summary>
        public void SetIDR(S2253_IDRSetting idr)
        {
            if (Environment.Is64BitProcess)
            {
                S2253_SetIDR_x64(idr, BoardToUse, 0);
                S2253_SetIDR_x64(idr, BoardToUse, 1);
            }
            else
            {
                S2253_SetIDR(idr, BoardToUse, 0);
                S2253_SetIDR(idr, BoardToUse, 1);
            }
        }

        public S2253_InterpolateMode InterpolateMode
        {
            get { return GetInterpolateMode();}
            set { SetInterpolateMode(value); }
        }

        /// <summary>
        /// Returns Off when the native call writes nothing.
        /// </summary>
        private S2253_InterpolateMode GetInterpolateMode()
        {
            S2253_InterpolateMode interpolateMode = S2253_InterpolateMode.Off;

            if (Environment.Is64BitProcess)
                S2253_GetInterpolateMode_x64(ref interpolateMode, BoardToUse);
            else
                S2253_GetInterpolateMode(ref interpolateMode, BoardToUse);

            return interpolateMode;
        }

        private void SetInterpolateMode(S2253_InterpolateMode interpolateMode)
        {
            if (Environment.Is64BitProcess)
                S2253_SetInterpolateMode_x64(interpolateMode, BoardToUse);
            else
                S2253_SetInterpolateMode(interpolateMode, BoardToUse);
        }

        /// <summary>
        /// Applies the same size to both streams, so they cannot differ through this method.
        /// </summary>
        public void SetImageSize(int width, int height)
        {
            if (Environment.Is64BitProcess)
            {
                S2253_SetImageSize_x64(width, height, BoardToUse, 0);
                S2253_SetImageSize_x64(width, height, BoardToUse, 1);
            }
            else
            {
                S2253_SetImageSize(width, height, BoardToUse, 0);
                S2253_SetImageSize(width, height, BoardToUse, 1);
            }
        }

        /// <summary>
        /// The filename goes with bUnicode false, and C# DllImport marshals strings as ANSI by
        /// default. The device is the literal 0, not BoardToUse.
        /// </summary>
        public void StartRecording(string filename, int StreamID)
        {
            if (Environment.Is64BitProcess)
                S2253_StartRecord_x64(filename, false, 0, StreamID);
            else
                S2253_StartRecord(filename, false, 0, StreamID);
        }
        /// <summary>
        /// Uses the generic StopStream import on the given stream index. No recording-specific stop
        /// call exists.
        /// </summary>
        public void StopRecording(int StreamID)
        {
            if (Environment.Is64BitProcess)
                S2253_StopStream_x64(BoardToUse, StreamID);
            else
                S2253_StopStream(BoardToUse, StreamID);
        }

        /// <summary>
        /// Set per stream, and the mode values are the VideoOnly and AudioVideo constants.
        /// </summary>
        public void SetRecordingMode(S2253_RecordingMode recordingMode, int StreamID)
        {
            if (Environment.Is64BitProcess)
                S2253_SetRecordMode_x64(recordingMode, BoardToUse, StreamID);
            else
                S2253_SetRecordMode(recordingMode, BoardToUse, StreamID);
        }

        /// <summary>
        /// Returns MPEG4 (0) when the native call writes nothing.
        /// </summary>
        private S2253_StreamType GetStreamType(int StreamID)
        {
            S2253_StreamType streamType = S2253_StreamType.MPEG4;
            if (Environment.Is64BitProcess)
                S2253_GetStreamType_x64(ref streamType, BoardToUse, StreamID);
            else
                S2253_GetStreamType(ref streamType, BoardToUse, StreamID);

            return streamType;
        }

        private void SetStreamType(S2253_StreamType streamType, int StreamID)
        {
            if (Environment.Is64BitProcess)
                S2253_SetStreamType_x64(streamType, BoardToUse, StreamID);
            else
                S2253_SetStreamType(streamType, BoardToUse, StreamID);
        }

        /// <summary>
        /// Board-wide output routing. The constructor sets Output_Idle.
        /// </summary>
        public void SetOutputMode(S2253_Output_Mode outputMode)
        {
            if (Environment.Is64BitProcess)
                S2253_SetOutputMode_x64(outputMode, BoardToUse);
            else
                S2253_SetOutputMode(outputMode, BoardToUse);
        }

        public void SetOutputVGA(Boolean enableVGA)
        {
            if (Environment.Is64BitProcess)
                S2253_SetOutputVGA_x64(enableVGA, BoardToUse);
            else
                S2253_SetOutputVGA(enableVGA, BoardToUse);
        }

        /// <summary>
        /// Applies the preview type to both streams.
        /// </summary>
        public void SetPreviewType(S2253_PreviewType previewType)
        {
            if (Environment.Is64BitProcess)
            {
                S2253_SetPreviewType_x64(previewType, BoardToUse, 0);
                S2253_SetPreviewType_x64(previewType, BoardToUse, 1);
            }
            else
            {
                S2253_SetPreviewType(previewType, BoardToUse, 0);
                S2253_SetPreviewType(previewType, BoardToUse, 1);
            }
        }

        private void SetAudioInput(S2253_AudioInput audioInput)
        {
            if (Environment.Is64BitProcess)
                S2253_SetAudioInput_x64(audioInput, BoardToUse);
            else
                S2253_SetAudioInput(audioInput, BoardToUse);
        }

        /// <summary>
        /// Builds one OSD record per channel i and sends it to the stream with the same index, 0
        /// then 1. Every record is switched on, transparent, placed at the top with offsets 10 and
        /// 4, with fraction 0, ddmm 1, year2 0 and the given text.
        /// </summary>
        private void SetOSD(string OSDText)
        {
            for (int i = 0; i < 2; i++)
            {
                // A fresh struct for each channel, so no field carries over between the two calls.
                S2253_OSD osd = new S2253_OSD();
                osd.osdChan = i;
                osd.ddmm = 1;
                osd.fraction = 0;
                osd.transparent = 1;
                osd.year2 = 0;
                osd.xoffset = 10;
                osd.yoffset = 4;
                osd.osdOn = 1;
                osd.positionTop = 1;
                osd.line = OSDText;

                if (Environment.Is64BitProcess)
                    S2253_SetOsd_x64(S2253_OSDType.Text, ref osd, BoardToUse, i);
                else
                    S2253_SetOsd(S2253_OSDType.Text, ref osd, BoardToUse, i);
            }
        }
    }

    /// <summary>
    /// GPIO pin for the LEDs
    /// </summary>
    public enum GPIO
    {
        GPIO0,
        GPIO1,
        GPIO2,
        GPIO3
    }

    /// <summary>
    /// State of LEDs
    /// </summary>
    public enum LED_State
    {
        /// <summary>
        /// Ordinals are ON=0 and OFF=1, but SetGPIOOutput compares against ON rather than sending
        /// these numbers.
        /// </summary>
        ON,
        OFF
    }

    /// <summary>
    /// Colours of LEDs
    /// </summary>
    public enum LED_Colour
    {
        Red,
        Green,
        Blue,
        All
    }

    public enum S2253_RecordingMode
    {
        VideoOnly = 0,  // MID2253_RECORD_MODE_VIDEO
        AudioVideo = 1  // MID2253_RECORD_MODE_AUDVID
    }

    public enum S2253_Output_Mode
    {
        Output_Idle = 0,
        Output_Passthru = 1,
        Output_Colorbars = 2,
        Output_Flash = 3,
        Output_Stream = 4
    }

    public enum S2253_PreviewType
    {
        Default = 0,    //	Use default preview settings.
        VMR9 = 1,       //	Use VMR9 to display preview video.
        VMR7 = 2,       //	Use VMR7 to display preview video since VMR9 is incompatible with the encode passthrough display path.
        Legacy = 3      //	Use Legacy video display mode since VMR7 and VMR9 might not be available on this platform.
    }

    public enum S2253_AudioInput
    {
        Microphone = 0,
        LineIn = 1
    }

    public enum S2253_InterpolateMode
    {
        Off = 0,
        On = 1
    }

    public enum S2253_StreamType
    {
        MPEG4 = 0,          //mp4
        H264 = 1,          // h264
        MJPEG = 2,          // mjpeg
        UYVY = 3,           // yuv422 - uncompressed YUV444
        Y800 = 4,           //MID2253_STRM_GREY	- grayscale, single plane
        M4TS = 5,           //MID2253_STRM_MPTS	- MPEG4 ES transport stream
        H4TS = 6            //MID2253_STRM_HPTS	- H264 ES transport stream
    }

    /// <summary>
    /// Numbering starts at 1. Value 0 is undefined and is the seed GetVideoSystem returns when
    /// nothing is written.
    /// </summary>
    public enum S2253_VideoSystem
    {
        PAL = 1,
        NTSC = 2
    }


    /// <summary>
    /// The ordinals 0, 1 and 2 go to the native SetIDR unchanged.
    /// </summary>
    public enum S2253_IDRSetting
    {
        StartOfStream,
        EveryGOP,
        EveryOtherGOP
    }

    public enum S2253_OSDType
    {
        Text = 1
    }

    /// <summary>
    /// Internal. Only FIRMWARE is read, and only in the constructor.
    /// </summary>
    enum S2253_PARAM
    {
        MID2253_PARAM_FIRMWARE = 0,    /* read only */
        MID2253_PARAM_BOOTLOADER = 1,  /* read only */
        MID2253_PARAM_EEPROM = 2,      /* read only */
    }

    /// <summary>
    /// Passed by ref to SetClock in declared order: the 64-bit sec, then the 32-bit usec.
    /// </summary>
    struct S2253_UserClock
    {
        public ulong sec;
        public uint usec;
    }

    /// <summary>
    /// Fields are marshalled in declared order, so reordering or resizing any field changes what
    /// the native OSD call reads.
    /// </summary>
    struct S2253_OSD
    {
        public int osdOn;
        public int osdChan;
        public int transparent;
        public int positionTop;
        public int ddmm;
        public int year2;
        public int fraction;
        /// <summary>
        /// An inline array of 80 characters, not a pointer. ByValTStr keeps room for the
        /// terminator, so text past 79 characters is cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string line;
        public int xoffset;
        public int yoffset;
    }

    /// <summary>
    /// Only dll_Version is read. The eight UInt32 fields give a 32-byte block for the native call
    /// to fill.
    /// </summary>
    struct S2253_VersionInfo
    {
        public UInt32 dll_Version;
        public UInt32 driver_Version;
        public UInt32 reserved0;
        public UInt32 reserved1;
        public UInt32 reserved2;
        public UInt32 reserved3;
        public UInt32 reserved4;
        public UInt32 reserved5;
    }
}
