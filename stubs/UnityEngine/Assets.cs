// Stand-in for the Unity engine (UnityEngine): assets by name, saved preferences, the application
// and screen, the log, and the active scene. Resources answers with what the host registered under
// a name, otherwise with a blank placeholder of the asked type. PlayerPrefs live in one file whose
// path the GAME_PREFS setting gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> blanks = new Dictionary<string, Object>();

        /// <summary>For the host: the asset that Resources.Load answers for a name (a room prefab, a font).</summary>
        public static void Register(string path, Object asset) { assets[path] = asset; }

        /// <summary>Untyped loads in the game are sounds unless the host registered the name, so the blank is a clip.</summary>
        public static Object Load(string path)
        {
            Object o;
            return assets.TryGetValue(path, out o) ? o : Load(path, typeof(AudioClip));
        }

        public static Object Load(string path, Type type)
        {
            Object o;
            if (assets.TryGetValue(path, out o) && (type == typeof(Object) || type.IsInstanceOfType(o))) return o;
            if (type == typeof(Object) || type == typeof(GameObject) || type.IsAbstract) return null;
            string key = type.Name + ":" + path;
            if (!blanks.TryGetValue(key, out o))
            {
                o = type == typeof(Texture) ? new Texture2D(1, 1) : (type == typeof(Texture2D) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(type, true));
                o.name = path;
                blanks[key] = o;
            }
            return o;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        /// <summary>
        /// Both unload calls do nothing here, where Unity frees loaded assets.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
        public static void UnloadUnusedAssets() { }
        internal static void Reset() { assets.Clear(); blanks.Clear(); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string file;

        static string FilePath()
        {
            string p = Environment.GetEnvironmentVariable("GAME_PREFS");
            if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dungeon-playerprefs.json");
            return p;
        }

        static Dictionary<string, string> Values()
        {
            string p = FilePath();
            if (values != null && p == file) return values;
            file = p;
            values = new Dictionary<string, string>();
            if (File.Exists(p))
            {
                try { values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(p)) ?? values; }
                catch (JsonException) { }
            }
            return values;
        }

        static void Set(string key, string v) { Values()[key] = v; Save(); }

        public static void SetInt(string key, int v) { Set(key, "i:" + v.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float v) { Set(key, "f:" + v.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string v) { Set(key, "s:" + v); }

        static string Get(string key, char kind)
        {
            string v;
            return Values().TryGetValue(key, out v) && v.Length >= 2 && v[0] == kind ? v.Substring(2) : null;
        }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int d) { string v = Get(key, 'i'); return v == null ? d : int.Parse(v, CultureInfo.InvariantCulture); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float d) { string v = Get(key, 'f'); return v == null ? d : float.Parse(v, CultureInfo.InvariantCulture); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string d) { return Get(key, 's') ?? d; }
        public static void DeleteKey(string key) { Values().Remove(key); Save(); }
        public static void DeleteAll() { Values().Clear(); Save(); }

        public static void Save()
        {
            string p = FilePath();
            string dir = Path.GetDirectoryName(p);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(p, JsonSerializer.Serialize(Values()));
        }

        internal static void Reset() { values = null; file = null; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static int targetFrameRate = -1;

        /// <summary>Every URL the game asked to open; nothing is opened.</summary>
        public static readonly List<string> openedURLs = new List<string>();
        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Debug.Log("OpenURL: " + url);
        }
        public static void Quit() { Debug.Log("Application.Quit"); }
    }

    public static class Screen
    {
        public static int width = 1200;
        public static int height = 750;
        public static float dpi = 96f;
        public static bool fullScreen;
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard error rather than to the Unity console.
        /// </summary>
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get { return 0; } }
        public string name { get { return "main"; } }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(); }
    }
}
