// Stand-in for the Unity engine (UnityEngine): Application, PlayerPrefs, Resources, TextAsset, Debug, Time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";
        public static string persistentDataPath { get { return Directory.CreateDirectory(EngineHost.PersistentDataPath).FullName; } }
        public static string temporaryCachePath { get { return Directory.CreateDirectory(Path.Combine(EngineHost.PersistentDataPath, "tmp")).FullName; } }

        // The load is carried out during the current frame, after the coroutines (see EngineHost).
        public static AsyncOperation LoadLevelAsync(string levelName) { return EngineHost.RequestLoad(levelName); }

        public static void OpenURL(string url)
        {
            // Nothing is opened here; the URL is only logged and recorded, while Unity hands it to
            // the browser.
            Debug.Log("OpenURL: " + url);
            EngineHost.OpenedURLs.Add(url);
        }

        public static void ExternalCall(string functionName, params object[] args)
        {
            // No page function is called here; the call is only logged and recorded, while Unity
            // calls into the hosting web page.
            Debug.Log("ExternalCall: " + functionName + "(" + string.Join(", ", args) + ")");
            EngineHost.ExternalCalls.Add(new KeyValuePair<string, object[]>(functionName, args));
        }
    }

    // Kept in persistentDataPath/PlayerPrefs.json, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;   // values typed by prefix: "i:" int, "s:" string

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Prefs
        {
            get
            {
                return prefs ?? (prefs = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>());
            }
        }

        internal static void Reload() { prefs = null; }

        public static string GetString(string key, string defaultValue = "")
        {
            return Prefs.TryGetValue(key, out string v) && v.StartsWith("s:") ? v.Substring(2) : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Prefs.TryGetValue(key, out string v) && v.StartsWith("i:") ? int.Parse(v.Substring(2), CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetString(string key, string value) { Set(key, "s:" + value); }
        public static void SetInt(string key, int value) { Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture)); }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }

        static void Set(string key, string value)
        {
            // Every change is written to the file at once, while Unity writes prefs on Save or at
            // quit.
            Prefs[key] = value;
            Save();
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        internal TextAsset(string text) { this.text = text; }
        public override string ToString() { return text; }
    }

    // Loads from the output's Resources folder: .txt as TextAsset, .png as Texture2D, .mat as Material; cached by path.
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object o) && o) return o;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(file + ".txt")) o = new TextAsset(File.ReadAllText(file + ".txt"));
            else if (File.Exists(file + ".png"))
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file + ".png"));
                o = texture;
            }
            else if (File.Exists(file + ".mat")) o = Material.LoadFromFile(file + ".mat");
            else return null;
            o.name = Path.GetFileName(path);
            return cache[path] = o;
        }

        /// <summary>
        /// Completes at once and unloads nothing, while Unity frees unreferenced assets over time.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

        internal static void Clear() { cache.Clear(); }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(Text(message)); }
        public static void LogWarning(object message) { Write("Warning: " + Text(message)); }
        public static void LogError(object message) { Write("Error: " + Text(message)); }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        static void Write(string line)
        {
            lock (EngineHost.Log) EngineHost.Log.Add(line);
            Console.Out.WriteLine(line);
        }
    }

    // Game time advances by EngineHost.FrameStep each frame.
    public static class Time
    {
        static double now, levelLoaded;

        /// <summary>
        /// A fixed step each frame, while Unity's deltaTime follows the real frame duration.
        /// </summary>
        public static float deltaTime { get { return EngineHost.FrameStep; } }
        public static float time { get { return (float)now; } }
        public static float timeSinceLevelLoad { get { return (float)(now - levelLoaded); } }
        public static int frameCount { get; private set; }

        internal static double exactTime { get { return now; } }
        internal static void Advance(float step) { frameCount++; now += step; }
        internal static void LevelLoaded() { levelLoaded = now; }
        internal static void Reset() { now = levelLoaded = 0; frameCount = 0; }
    }
}
