/*
 * Exposes the service's appSettings entries as typed properties. The configuration is read again
 * on every access, with a fallback value when an entry is missing or does not parse.
 */
using System;
using System.Configuration;
using PellaBex;

namespace Bravevex.Endoscopy.ImageCaptureService
{
    public static class Settings
    {
        public static bool DoubleBeep => ConvertToBool("DoubleBeep");

        public static bool SingleBeep => ConvertToBool("SingleBeep");

        public static string VideoOverlayMessage => GetSetting("VideoOverlayMessage");

        /// <summary>
        /// Unset means true, so recordings stay on disk unless this is set to false.
        /// </summary>
        public static bool StoreMediaLocally => ConvertToBool("StoreMediaLocally");

        public static string StoredMediaFileDirectory => GetSetting("StoredMediaFileDirectory");

        public static string DirectShowVideoInputDeviceName => GetSetting("DirectShowVideoInputDeviceName");

        public static string PolicyAllowedDomains => GetSetting("PolicyAllowedDomains");

        public static double SensorayStopSleepSeconds => ConvertToDouble("SensorayStopSleepSeconds", 3);

        /// <summary>
        /// The default 3000000 is used when the entry is missing or not an integer; for example
        /// "3M" gives the default.
        /// </summary>
        public static int VideoBitrate => ConvertToInt("VideoBitrate", 3000000);

        public static int VideoAvgFps => ConvertToInt("VideoAvgFps", 25);

        /// <summary>
        /// Enum names match without regard to case. A blank or unrecognised value gives XI100D_SDI.
        /// </summary>
        public static TriggerDeviceType TriggerDeviceType => ConvertToEnumOrDefault("TriggerDeviceType", TriggerDeviceType.XI100D_SDI);

        private static T ConvertToEnumOrDefault<T>(string settingName, T defaultValue)
            where T : struct
        {
            string stringValue = GetSetting(settingName);

            if (string.IsNullOrWhiteSpace(stringValue))
            {
                return defaultValue;
            }

            T value;

            return (Enum.TryParse(stringValue, true, out value)) ? value : defaultValue;
        }

        /// <summary>
        /// Defaults to true: a missing, blank or unparsable value gives true. Only text that parses
        /// as false, such as "false" or "FALSE", turns the setting off.
        /// </summary>
        private static bool ConvertToBool(string key)
        {
            string strValue = GetSetting(key);

            bool value;

            return string.IsNullOrWhiteSpace(strValue) || !bool.TryParse(strValue, out value) || value;
        }

        private static int ConvertToInt(string key, int defaultValue)
        {
            string strValue = GetSetting(key);

            int value;

            return (!string.IsNullOrWhiteSpace(strValue) && int.TryParse(strValue, out value)) ? value : defaultValue;
        }

        private static double ConvertToDouble(string key, double defaultValue)
        {
            string strValue = GetSetting(key);

            double value;

            // double.TryParse uses the current culture, so the decimal separator follows the
            // machine's locale. When parsing fails, SensorayStopSleepSeconds, for example, falls
            // back to 3.
            return (!string.IsNullOrWhiteSpace(strValue) && double.TryParse(strValue, out value)) ? value : defaultValue;
        }

        private static string GetSetting(string key)
        {
            // A missing key gives null, which every converter above treats as unset.
            return ConfigurationManager.AppSettings[key];
        }
    }
}
