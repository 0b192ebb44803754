// Stand-in for Unity's Remote Settings (UnityEngine.RemoteSettings). Values come from a local JSON
// object file: the env var REMOTE_SETTINGS_FILE, else "<Application.persistentDataPath>/remote_settings.json".
// The host calls the stand-in API RemoteSettings.ForceUpdate() once the scene has started: if the
// file exists it is loaded and Updated is raised.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.Purchasing;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        public static event UpdatedEventHandler Updated;

        static Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>Stand-in: the settings file read by ForceUpdate.</summary>
        public static string FilePath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("REMOTE_SETTINGS_FILE");
                return string.IsNullOrEmpty(env) ? Path.Combine(Application.persistentDataPath, "remote_settings.json") : env;
            }
        }

        /// <summary>Stand-in: loads the settings file if it exists and raises Updated; returns whether it did.</summary>
        public static bool ForceUpdate()
        {
            var path = FilePath;
            if (!File.Exists(path)) return false;
            values = MiniJson.JsonDecode(File.ReadAllText(path)) as Dictionary<string, object> ?? new Dictionary<string, object>();
            Debug.Log("RemoteSettings: loaded " + values.Count + " values from " + path);
            if (Updated != null) Updated();
            return true;
        }

        /// <summary>Stand-in: forgets the values and the Updated handlers (for tests).</summary>
        public static void Reset() { values = new Dictionary<string, object>(); Updated = null; }

        public static bool HasKey(string key) { return values.ContainsKey(key); }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            double d;
            return Number(key, out d) ? (float)d : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            double d;
            return Number(key, out d) ? (int)d : defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            object v;
            return values.TryGetValue(key, out v) && v is bool ? (bool)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            if (!values.TryGetValue(key, out v) || v == null) return defaultValue;
            return v is double ? ((double)v).ToString(CultureInfo.InvariantCulture) : v.ToString();
        }

        static bool Number(string key, out double d)
        {
            object v;
            d = 0;
            if (!values.TryGetValue(key, out v)) return false;
            if (v is double) { d = (double)v; return true; }
            return v is string && double.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }
    }
}
