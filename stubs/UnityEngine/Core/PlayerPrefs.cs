// Stand-in for the engine (UnityEngine): PlayerPrefs kept in a JSON file under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints = new Dictionary<string, int>();
            public Dictionary<string, float> Floats = new Dictionary<string, float>();
            public Dictionary<string, string> Strings = new Dictionary<string, string>();
        }

        static Store s_store;
        static string s_path;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Data
        {
            get
            {
                var path = FilePath;
                if (s_store == null || s_path != path)
                {
                    s_path = path;
                    s_store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                }
                return s_store;
            }
        }

        internal static void ClearCache() { s_store = null; s_path = null; }

        public static void Save() { if (s_store != null) File.WriteAllText(s_path, JsonConvert.SerializeObject(s_store)); }

        static void Remove(Store d, string key) { d.Ints.Remove(key); d.Floats.Remove(key); d.Strings.Remove(key); }

        /// <summary>
        /// Each setter, like DeleteKey, writes the whole file at once through Save, unlike Unity,
        /// which keeps changes in memory until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { var d = Data; Remove(d, key); d.Ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { var d = Data; Remove(d, key); d.Floats[key] = value; Save(); }
        public static void SetString(string key, string value) { var d = Data; Remove(d, key); d.Strings[key] = value; Save(); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { int v; return Data.Ints.TryGetValue(key, out v) ? v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { float v; return Data.Floats.TryGetValue(key, out v) ? v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return Data.Strings.TryGetValue(key, out v) ? v : defaultValue; }

        public static bool HasKey(string key) { var d = Data; return d.Ints.ContainsKey(key) || d.Floats.ContainsKey(key) || d.Strings.ContainsKey(key); }
        public static void DeleteKey(string key) { Remove(Data, key); Save(); }
        public static void DeleteAll() { s_store = new Store(); s_path = FilePath; Save(); }
    }
}
