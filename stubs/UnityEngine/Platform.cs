// Stand-in for the Unity engine: the phone around the game: Application, PlayerPrefs (a file under GAME_DATA), Screen, SystemInfo, TouchScreenKeyboard, JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        // Writes a blank screen-sized picture; a relative path is taken from persistentDataPath, as on phones.
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(persistentDataPath, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
        }
    }

    public static class PlayerPrefs
    {
        class Store { public Dictionary<string, int> ints = new(); public Dictionary<string, float> floats = new(); public Dictionary<string, string> strings = new(); }
        static Store store;
        static string file;

        // Loaded on first use (again when GAME_DATA changes), saved on every change.
        static Store Prefs
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (path != file)
                {
                    file = path;
                    store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : new Store();
                }
                return store;
            }
        }

        static void Set<T>(Dictionary<string, T> d, string key, T value)
        {
            DeleteKey(key);
            d[key] = value;
            Save();
        }

        public static void SetInt(string key, int value) { Set(Prefs.ints, key, value); }
        public static void SetFloat(string key, float value) { Set(Prefs.floats, key, value); }
        public static void SetString(string key, string value) { Set(Prefs.strings, key, value); }
        public static int GetInt(string key, int defaultValue = 0) => Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static bool HasKey(string key) => Prefs.ints.ContainsKey(key) || store.floats.ContainsKey(key) || store.strings.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Prefs.ints.Remove(key) | store.floats.Remove(key) | store.strings.Remove(key)) Save();
        }

        public static void Save() { File.WriteAllText(file ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonConvert.SerializeObject(Prefs)); }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed portrait size, where Unity reports the real display.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// True unless GYROSCOPE is set to "0", where Unity asks the hardware.
        /// </summary>
        public static bool supportsGyroscope => Environment.GetEnvironmentVariable("GYROSCOPE") != "0";
    }

    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard last;
        public string text { get; set; }
        public bool done { get; private set; }

        public static TouchScreenKeyboard Open(string text) => last = new TouchScreenKeyboard { text = text ?? "" };

        // The console's `keyboard text`: the player types text on the last opened keyboard and presses done.
        public static void ConsoleFinish(string text)
        {
            if (last == null) return;
            last.text = text;
            last.done = true;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also fills properties and dictionaries, which Unity's JsonUtility leaves out.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
