using System.Runtime.InteropServices;

namespace Bravevex.Endoscopy.ImageCaptureService.Devices.Sensoray
{
    /// <summary>
    /// P/Invoke declarations for the Sensoray 2253 SDK (mid2253.dll), on the same native entry
    /// points as PellaBex's Sensoray2253. Every call returns 0 on success.
    /// </summary>
    public static class SensorayDll
    {
        /// <summary>
        /// Loaded on the first call; if the DLL cannot be found, that call throws
        /// DllNotFoundException.
        /// </summary>
        private const string Dll = "mid2253.dll";

        /// <summary>
        /// Only OK and UNKNOWN are named; the methods return plain int, so compare with (int)OK.
        /// </summary>
        public enum MID2253_ERROR_CODE
        {
            UNKNOWN = -1,
            OK = 0
        }

        public enum MID2253_VIDSYS
        {
            MID2253_VIDSYS_PAL = 1
        }

        public enum MID2253_OUTPUT_MODE
        {
            MID2253_OUTPUT_PASSTHRU = 1
        }

        public enum MID2253_PREVIEWTYPE
        {
            MID2253_PREVIEWTYPE_DEFAULT = 0
        }

        /// <summary>
        /// Private; the public SetOsd always passes this type, so only text OSDs can be set.
        /// </summary>
        private const int MID2253_OSDTYPE_TEXT = 1;

        /// <summary>
        /// Passed field by field in the order declared here; reordering or resizing a field changes
        /// what native code reads.
        /// </summary>
        public struct MID2253CLOCK
        {
            public ulong sec;
            public uint usec;
        }

        public struct MID2253OSD
        {
            public int osdOn;
            public int osdChan;
            public int transparent;
            public int positionTop;
            public int ddmm;
            public int year2;
            public int fraction;
            /// <summary>
            /// Inlined as a fixed buffer of 80 ANSI characters, the struct's default charset;
            /// longer text is cut to fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string line;
            public int xoffset;
            public int yoffset;
        }

        [DllImport(Dll, EntryPoint = "S2253_Open")]
        public static extern int OpenBoard(int deviceId);

        [DllImport(Dll, EntryPoint = "S2253_Close")]
        public static extern int CloseBoard(int deviceId);

        /// <summary>
        /// The count comes back through numDevices; the return value is only the error code.
        /// </summary>
        [DllImport(Dll, EntryPoint = "S2253_GetNumDevices")]
        public static extern int GetNumDevices(ref int numDevices);

        [DllImport(Dll, EntryPoint = "S2253_SetClock")]
        public static extern int SetClock(ref MID2253CLOCK clock, int deviceId);

        [DllImport(Dll, EntryPoint = "S2253_SetVidSys")]
        public static extern int SetVidSys(MID2253_VIDSYS videoSystem, int deviceId);

        [DllImport(Dll, EntryPoint = "S2253_GetVidSys")]
        public static extern int GetVidSys(ref MID2253_VIDSYS videoSystem, int deviceId);

        [DllImport(Dll, EntryPoint = "S2253_EnableSnapshot")]
        public static extern int EnableSnapshot(int enable, int deviceId, int streamIndex);

        [DllImport(Dll, EntryPoint = "S2253_SetStreamType")]
        public static extern int SetStreamType(int streamType, int deviceId, int streamIndex);

        [DllImport(Dll, EntryPoint = "S2253_SetImageSize")]
        public static extern int SetImageSize(int width, int height, int deviceId, int streamIndex);

        [DllImport(Dll, EntryPoint = "S2253_SetInterpolateMode")]
        public static extern int SetInterpolateMode(int mode, int deviceId);

        [DllImport(Dll, EntryPoint = "S2253_SetIDR")]
        public static extern int SetIDR(int idr, int deviceId, int streamIndex);

        [DllImport(Dll, EntryPoint = "S2253_SetOutputMode")]
        public static extern int SetOutputMode(MID2253_OUTPUT_MODE outputMode, int deviceId);

        [DllImport(Dll, EntryPoint = "S2253_SetPreviewType")]
        public static extern int SetPreviewType(MID2253_PREVIEWTYPE previewType, int deviceId, int streamIndex);

        /// <summary>
        /// A .NET bool marshals as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport(Dll, EntryPoint = "S2253_SetOutputVGA")]
        public static extern int SetOutputVGA(bool enable, int deviceId);

        /// <summary>
        /// Arguments are passed by position, so their order here must match the native function's
        /// order.
        /// </summary>
        [DllImport(Dll, EntryPoint = "S2253_SetInputCrop")]
        public static extern int SetInputCrop(int left, int top, int width, int height, int deviceId);

        [DllImport(Dll, EntryPoint = "S2253_SetOsd")]
        private static extern int SetOsd(int osdType, ref MID2253OSD osd, int deviceId, int streamIndex);

        /// <summary>
        /// Sets a text OSD on the given stream.
        /// </summary>
        public static int SetOsd(ref MID2253OSD osd, int deviceId, int streamIndex)
        {
            return SetOsd(MID2253_OSDTYPE_TEXT, ref osd, deviceId, streamIndex);
        }
    }
}
