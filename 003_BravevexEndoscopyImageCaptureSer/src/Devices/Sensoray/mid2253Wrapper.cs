/*
 * Static access to the Sensoray 2253 board through SensorayDll, used by SensorayDevice from both
 * its start thread and its capture thread. Every public member takes SensorayLock so those calls
 * never overlap, and because C# locks are re-entrant, Connect can call SetVideoToPAL and SetOSD
 * while holding it. Connect opens the board, checks that a device exists, sets its clock, forces
 * PAL, clears the overlay and applies fixed capture settings; Disconnect closes the board and
 * swallows any exception.
 */
using System;
using NLog;

namespace Bravevex.Endoscopy.ImageCaptureService.Devices.Sensoray
{
    public static class mid2253Wrapper
    {
        /// <summary>
        /// Error text Connect reports for zero devices; SensorayDevice compares against it to raise
        /// NoVideoDeviceAvailable.
        /// </summary>
        public const string NoSensorayDevicesFound = "No Sensoray devices found";

        private readonly static Logger _logger = LogManager.GetCurrentClassLogger();

        private static readonly object SensorayLock = new object();

        /// <summary>
        /// Returns false with error set at the first failing step, which can leave the board open;
        /// SensorayDevice calls Disconnect in that case.
        /// </summary>
        public static bool Connect(ref string error)
        {
            lock (SensorayLock)
            {
                if (!HandleError(SensorayDll.OpenBoard(-1), ref error))
                {
                    return false;
                }

                int numDevices = 0;

                if (!HandleError(SensorayDll.GetNumDevices(ref numDevices), ref error))
                {
                    return false;
                }

                if (numDevices < 1)
                {
                    error = NoSensorayDevicesFound;
                    _logger.Warn(NoSensorayDevicesFound);
                    return false;
                }

                // The board clock gets whole seconds from 1970-01-01 to the local time that
                // DateTime.Now gives.
                var epoch = new DateTime(1970, 1, 1);

                var clock = new SensorayDll.MID2253CLOCK
                {
                    sec = Convert.ToUInt32((DateTime.Now - epoch).TotalSeconds),
                    usec = 0
                };

                if (!HandleError(SensorayDll.SetClock(ref clock, 0), ref error))
                {
                    return false;
                }

                if (!HandleError(SetVideoToPAL(), ref error))
                {
                    return false;
                }

                // The results of the calls from here on are not checked, so Connect returns true
                // once PAL is set. The 720x576 size matches what SensorayDevice expects for each
                // frame.
                SetOSD("");
                SensorayDll.EnableSnapshot(0, 0, 0);
                SensorayDll.SetStreamType(3, 0, 0);
                SensorayDll.SetImageSize(720, 576, 0, 0);
                SensorayDll.SetInterpolateMode(0, 0);
                SensorayDll.SetIDR(0, 0, 0);
                SensorayDll.SetOutputMode(SensorayDll.MID2253_OUTPUT_MODE.MID2253_OUTPUT_PASSTHRU, 0);
                SensorayDll.SetPreviewType(SensorayDll.MID2253_PREVIEWTYPE.MID2253_PREVIEWTYPE_DEFAULT, 0, 0);
                SensorayDll.SetOutputVGA(false, 0);
                SensorayDll.SetInputCrop(8, 0, 704, 576, 0);

                return true;
            }
        }

        public static int SetVideoToPAL()
        {
            lock (SensorayLock)
            {
                _logger.Info("Attempting to set Sensoray format to PAL");
                return SensorayDll.SetVidSys(SensorayDll.MID2253_VIDSYS.MID2253_VIDSYS_PAL, 0);
            }
        }

        /// <summary>
        /// currentMode starts as PAL and GetVidSys's return value is not read, so the check reports
        /// PAL unless the call writes another mode.
        /// </summary>
        public static bool IsVideoTypePAL()
        {
            lock (SensorayLock)
            {
                SensorayDll.MID2253_VIDSYS currentMode = SensorayDll.MID2253_VIDSYS.MID2253_VIDSYS_PAL;
                SensorayDll.GetVidSys(ref currentMode, 0);
                return currentMode == SensorayDll.MID2253_VIDSYS.MID2253_VIDSYS_PAL;
            }
        }

        public static void Disconnect()
        {
            lock (SensorayLock)
            {
                try
                {
                    SensorayDll.CloseBoard(-1);
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Maps a raw result to MID2253_ERROR_CODE; any code other than OK is logged and becomes
        /// the error text as its enum name, and a value that fails to parse becomes UNKNOWN.
        /// </summary>
        private static bool HandleError(int result, ref string error)
        {
            if (!Enum.TryParse(result.ToString(), out SensorayDll.MID2253_ERROR_CODE resultCode))
            {
                resultCode = SensorayDll.MID2253_ERROR_CODE.UNKNOWN;
            }

            if (resultCode != SensorayDll.MID2253_ERROR_CODE.OK)
            {
                error = resultCode.ToString();
                _logger.Warn(error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the same text to channels 0 and 1, and blank or null text switches the overlay
        /// off. Returns 0 when both writes return 0, otherwise the last nonzero result, so a
        /// channel 1 failure hides a channel 0 one.
        /// </summary>
        public static int SetOSD(string text)
        {
            lock (SensorayLock)
            {
                int result = 0;
                for (int chan = 0; chan <= 1; chan++)
                {
                    var osd = new SensorayDll.MID2253OSD
                    {
                        osdChan = chan,
                        ddmm = 1,
                        fraction = 0,
                        transparent = 1,
                        year2 = 0,
                        xoffset = 10,
                        yoffset = 4,
                        osdOn = string.IsNullOrWhiteSpace(text) ? 0 : 1,
                        positionTop = 1,
                        line = text
                    };

                    int val = SensorayDll.SetOsd(ref osd, 0, chan);
                    if (val != 0)
                    {
                        result = val;
                    }
                }
                return result;
            }
        }
    }
}
