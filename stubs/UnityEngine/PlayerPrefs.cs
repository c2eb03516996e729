// Stands in for the Unity engine: PlayerPrefs. Kept in memory (EngineLoop.Reset clears them); when the host sets the
// stand-in-only StorageFile, they are read from that file and Save writes them back to it.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        sealed class Stored
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string storageFile;

        static PlayerPrefs()
        {
            ResetHooks.Add(() =>
            {
                values.Clear();
                storageFile = null;
            });
        }

        // Stand-in only: a file under the user's folder that keeps the prefs between runs (null: memory only).
        public static string StorageFile
        {
            get { return storageFile; }
            set
            {
                storageFile = value;
                values.Clear();
                if (value == null || !File.Exists(value))
                    return;
                Stored s = JsonSerializer.Deserialize<Stored>(File.ReadAllText(value)) ?? new Stored();
                foreach (KeyValuePair<string, int> p in s.ints)
                    values[p.Key] = p.Value;
                foreach (KeyValuePair<string, string> p in s.strings)
                    values[p.Key] = p.Value;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public static void SetInt(string key, int value) { values[key] = value; }
        public static int GetInt(string key) { return Get(key, 0); }
        public static void SetString(string key, string value) { values[key] = value; }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { values.Remove(key); }

        public static void Save()
        {
            // Nothing reaches the file unless Save is called; Unity also writes the prefs to disk
            // when the application quits, which this stub never does.
            if (storageFile == null)
                return;
            Stored s = new Stored();
            foreach (KeyValuePair<string, object> p in values)
            {
                if (p.Value is int)
                    s.ints[p.Key] = (int)p.Value;
                else
                    s.strings[p.Key] = (string)p.Value;
            }
            string dir = Path.GetDirectoryName(storageFile);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(storageFile, JsonSerializer.Serialize(s));
        }
    }
}
