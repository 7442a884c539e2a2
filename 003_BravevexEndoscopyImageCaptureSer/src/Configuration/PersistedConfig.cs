using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bravevex.Endoscopy.ImageCaptureService.Configuration
{
    /// <summary>
    /// Values that must survive a restart, kept as JSON in PersistedConfig.json beside the
    /// executable. Values come back as they read from JSON: whole numbers as long, text (and
    /// GUIDs) as string.
    /// </summary>
    public static class PersistedConfig
    {
        public const string LiveServiceInstanceId = "LiveServiceInstanceId";
        public const string LiveServiceInstanceToken = "LiveServiceInstanceToken";

        private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PersistedConfig.json");
        private static readonly object FileLock = new object();

        /// <summary>
        /// A key that is not stored gives DBNull.Value, as a database column without a value would.
        /// </summary>
        public static dynamic Get(string key)
        {
            lock (FileLock)
            {
                var value = Load()[key] as JValue;
                return value == null ? DBNull.Value : value.Value;
            }
        }

        public static void InsertOrUpdate(string key, object value)
        {
            lock (FileLock)
            {
                var config = Load();
                config[key] = JToken.FromObject(value);
                File.WriteAllText(FilePath, config.ToString(Formatting.Indented));
            }
        }

        public static void Delete(string key)
        {
            lock (FileLock)
            {
                var config = Load();
                if (config.Remove(key))
                {
                    File.WriteAllText(FilePath, config.ToString(Formatting.Indented));
                }
            }
        }

        private static JObject Load()
        {
            return File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
        }
    }
}
