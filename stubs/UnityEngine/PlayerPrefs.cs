// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static string _loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        // Read from the file on first use, and again when persistentDataPath has moved.
        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (_values == null || _loadedFrom != path)
                {
                    _values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
                    _loadedFrom = path;
                }
                return _values;
            }
        }

        internal static void Drop() => _values = null;
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out object value) && (value is long || value is int) ? System.Convert.ToInt32(value) : defaultValue;
        }

        public static void SetInt(string key, int value) => Values[key] = value;

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
        }

        public static void SetString(string key, string value) => Values[key] = value;

        /// <summary>
        /// Values reach the file only through this call. Unity also writes them when the
        /// application quits.
        /// </summary>
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
    }
}
