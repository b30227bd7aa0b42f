// Stand-in for UnityEngine.PlayerPrefs (Unity engine): saved key/value pairs in prefs.json in the data folder
// (Application.persistentDataPath); read at first use, written on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine {
    public static class PlayerPrefs {
        static Dictionary<string, JToken> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        internal static void Reset() => values = null;

        static Dictionary<string, JToken> Values {
            get {
                if (values != null) return values;
                values = new Dictionary<string, JToken>();
                if (File.Exists(FilePath)) {
                    try {
                        foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties()) values[p.Name] = p.Value;
                    } catch (Newtonsoft.Json.JsonException e) {
                        Debug.LogError("PlayerPrefs: cannot read " + FilePath + ": " + e.Message);
                    }
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteAll() => Values.Clear();

        public static void SetInt(string key, int value) => Values[key] = new JValue(value);

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;

        public static void SetString(string key, string value) => Values[key] = new JValue(value ?? "");

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v : defaultValue;

        /// <summary>
        /// Only this call writes the file, so values set without a later Save are lost. Unity also
        /// writes the prefs on its own when the application quits, which this stub never does.
        /// </summary>
        public static void Save() {
            var o = new JObject();
            foreach (var kv in Values) o[kv.Key] = kv.Value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, o.ToString());
        }
    }
}
