/*
 * Lists USB devices through WMI and checks whether a capture device is attached by matching device
 * names. GetUSBDevices keeps only Plug and Play entities with a hardware ID starting with USB\,
 * and IsDeviceConnected compares their names with either a name given by the caller or the known
 * names for the device type. The service's OnStart also uses the list to log device names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Bravevex.Endoscopy.ImageCaptureService.Intrastructure;
using NLog;

namespace Bravevex.Endoscopy.ImageCaptureService.Util
{
    internal static class UsbDeviceHelper
    {
        private static readonly Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Loopback tests count as connected without querying WMI. A non-blank usbDeviceName
        /// replaces the built-in names; matches ignore case and skip devices without a name.
        /// </summary>
        public static bool IsDeviceConnected(CaptureDeviceType deviceType, string usbDeviceName = null)
        {
            if (deviceType == CaptureDeviceType.LoopBackTest)
            {
                return true;
            }

            var deviceDescriptions = string.IsNullOrWhiteSpace(usbDeviceName) ? GetUsbDeviceDescription(deviceType) : new []{usbDeviceName};

            // Queried once and reused for every candidate name.
            var devices = GetUSBDevices();
            foreach (var name in deviceDescriptions)
            {
                if (devices.Any(d => d.Name != null && d.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only XI100DUSB and Sensoray have known names here; XI100DUSB matches either its HDMI or
        /// its SDI name.
        /// </summary>
        private static string[] GetUsbDeviceDescription(CaptureDeviceType deviceType)
        {
            switch (deviceType)
            {
                case CaptureDeviceType.XI100DUSB:
                    return new[] { "XI100DUSB-HDMI Video", "XI100DUSB-SDI Video" };
                case CaptureDeviceType.Sensoray:
                    return new[] { "Sensoray 2253 Multi-Codec Device" };
                case CaptureDeviceType.LoopBackTest:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A WMI failure is logged rather than thrown, and the devices collected before it are
        /// returned, so the list may be empty or partial.
        /// </summary>
        public static List<USBDeviceInfo> GetUSBDevices()
        {
            List<USBDeviceInfo> devices = new List<USBDeviceInfo>();

            try
            {
                using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_PnPEntity"))
                using (var collection = searcher.Get())
                {
                    foreach (var device in collection)
                    {
                        // Each property is cast directly to the expected type; a value of another
                        // type throws and ends the scan through the catch below.
                        var deviceInfo = new USBDeviceInfo(
                        (string)device.GetPropertyValue("DeviceID"),
                        (string[])device.GetPropertyValue("HardwareId"),
                        (string)device.GetPropertyValue("Name"));

                        if (deviceInfo.HardwareIds != null)
                        {
                            // A device counts as USB if any of its hardware IDs starts with USB\;
                            // entities without hardware IDs are skipped.
                            if (deviceInfo.HardwareIds.Any(h => h != null && h.StartsWith(@"USB\")))
                            {
                                devices.Add(deviceInfo);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Logger.Warn("Could not obtain USB device list (XP?): {0}", e.Message);
            }

            return devices;
        }
    }

    /// <summary>
    /// Holds the three WMI properties read for one device; the setters are private, so values are
    /// fixed at construction.
    /// </summary>
    internal class USBDeviceInfo
    {
        public USBDeviceInfo(string deviceID, string[] hardwareIds, string name)
        {
            this.DeviceID = deviceID;
            this.HardwareIds = hardwareIds;
            this.Name = name;
        }

        public string DeviceID { get; private set; }
        public string[] HardwareIds { get; private set; }
        public string Name { get; private set; }
    }
}
