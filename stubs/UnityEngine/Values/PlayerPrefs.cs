// Stand-in for UnityEngine.PlayerPrefs: int/float preferences kept in a JSON file
// ($UNITY_PLAYERPREFS, else the user's local app data folder), read on first use, written by Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new();
            public Dictionary<string, float> Floats { get; set; } = new();
        }

        private static Store store;

        static PlayerPrefs() => Engine.Resetting += () => store = null;

        private static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") is { Length: > 0 } path
            ? path
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn", "PlayerPrefs.json");

        private static Store Data
        {
            get
            {
                if (store != null) return store;
                try { store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)); }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
                return store ??= new Store();
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.Floats.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value) { DeleteKey(key); store.Ints[key] = value; }
        public static void SetFloat(string key, float value) { DeleteKey(key); store.Floats[key] = value; }

        public static void DeleteKey(string key)
        {
            Data.Ints.Remove(key);
            store.Floats.Remove(key);
        }

        /// <summary>
        /// Preferences reach the file only through this call, whereas Unity also writes them when
        /// the application quits.
        /// </summary>
        public static void Save()
        {
            var path = FilePath;
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, JsonSerializer.Serialize(Data));
        }
    }
}
