// Stand-in for Unity's engine services: Time, Input, Screen, Application, PlayerPrefs, Debug, SceneManager, WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps engine state in static fields. Input compares the held key set with heldBefore, which
    /// EndFrame turns over. Debug adds each line to Host.Logs and to standard error. PlayerPrefs
    /// live in a dictionary that only Save and Load move to and from Host.PrefsFile.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode
    {
        None, Space, Escape, Return, UpArrow, DownArrow, LeftArrow, RightArrow, W, A, S, D, JoystickButton0
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), heldBefore = new HashSet<KeyCode>();
        internal static readonly bool[] mouse = new bool[3];
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !heldBefore.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && heldBefore.Contains(key); }
        public static bool GetMouseButton(int button) { return mouse[button]; }

        /// <summary>A set axis value, else the arrow and W/S keys as Unity's default "Vertical" axis maps them.</summary>
        public static float GetAxis(string axisName)
        {
            if (axes.TryGetValue(axisName, out float value) && value != 0) return value;
            // Undefined axis names give 0 here and "Horizontal" has no key fallback, where Unity
            // throws for an axis that is not set up. Keyboard axes here also jump straight to -1,
            // 0 or 1, without Unity's smoothing.
            if (axisName != "Vertical") return 0;
            return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1 : 0);
        }

        internal static void EndFrame()
        {
            heldBefore.Clear();
            heldBefore.UnionWith(held);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, where Unity reports the real screen or window size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public enum RuntimePlatform { Android, IPhonePlayer, tvOS, WindowsEditor, LinuxPlayer }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        /// <summary>As Unity does on quitting, writes PlayerPrefs to disk.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            Host.QuitRequested = true;
            Host.Print("Application quit");
        }

        public static void OpenURL(string url) { Host.Print("Open URL " + url); }
    }

    /// <summary>Kept in memory; Save() writes them to Host.PrefsFile, read back at the next start.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }

        public static void Save()
        {
            if (string.IsNullOrEmpty(Host.PrefsFile)) return;
            Dictionary<string, string[]> saved = new Dictionary<string, string[]>();
            foreach (KeyValuePair<string, object> pair in values)
                saved[pair.Key] = new[] { pair.Value.GetType().Name, Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture) };
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Host.PrefsFile)));
            File.WriteAllText(Host.PrefsFile, JsonSerializer.Serialize(saved));
        }

        internal static void Load()
        {
            values.Clear();
            if (string.IsNullOrEmpty(Host.PrefsFile) || !File.Exists(Host.PrefsFile)) return;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            foreach (KeyValuePair<string, string[]> pair in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(Host.PrefsFile)))
            {
                string type = pair.Value[0], text = pair.Value[1];
                values[pair.Key] = type == "Int32" ? int.Parse(text, inv) : type == "Single" ? (object)float.Parse(text, inv) : text;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogException(Exception exception) { Write("Exception", exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0, bool depthTest = true) { }

        private static void Write(string level, object message)
        {
            string line = level + ": " + message;
            Host.Logs.Add(line);
            Console.Error.WriteLine(line);
        }
    }

    public static class WWW
    {
        /// <summary>Form encoding, as Unity's: spaces become '+'.</summary>
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) { Host.pendingScene = sceneName; }
    }
}
