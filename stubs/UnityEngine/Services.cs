// Stand-in for UnityEngine's device and platform services: Input (fed by the host through SetTouch, Release and
// PressKey), Screen, Camera (a plain orthographic mapping), Canvas, RectTransformUtility, Application, SystemInfo,
// Debug (to stdout and Application.logMessageReceived), PlayerPrefs (a JSON file), Resources (files shipped in
// Resources/ beside the program), TextAsset and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public enum KeyCode { None = 0, Escape = 27, C = 99, E = 101, P = 112 }

    public static class Input
    {
        static bool fedDown, fedRelease, fedSeen;
        static Vector2 fedPosition;
        static Touch current;
        static bool hasTouch;
        static readonly HashSet<KeyCode> fedKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        /// <summary>Stand-in feed: a finger at (x, y) in screen pixels (Began on the first frame, then Moved or Stationary).</summary>
        public static void SetTouch(float x, float y) { fedDown = true; fedSeen = false; fedRelease = false; fedPosition = new Vector2(x, y); }
        /// <summary>Stand-in feed: the finger is lifted (Ended for one frame, then no touch; a touch no frame saw yet still begins first).</summary>
        public static void Release() { fedRelease = true; if (fedSeen) fedDown = false; }
        /// <summary>Stand-in feed: the key is down for the next frame.</summary>
        public static void PressKey(KeyCode key) { fedKeys.Add(key); }

        internal static void BeginFrame()
        {
            keysDown.Clear(); keysDown.UnionWith(fedKeys);
            fedKeys.Clear();
            if (fedDown)
            {
                Vector2 last = current.position;
                bool began = !hasTouch || current.phase == TouchPhase.Ended;
                Vector2 delta = began ? new Vector2(0f, 0f) : new Vector2(fedPosition.x - last.x, fedPosition.y - last.y);
                current = new Touch
                {
                    position = fedPosition,
                    phase = began ? TouchPhase.Began : (delta.x != 0f || delta.y != 0f ? TouchPhase.Moved : TouchPhase.Stationary)
                };
                hasTouch = true;
                fedSeen = true;
                if (fedRelease) fedDown = false;
            }
            else if (fedRelease && hasTouch && current.phase != TouchPhase.Ended)
            {
                current.phase = TouchPhase.Ended;
                fedRelease = false;
            }
            else { hasTouch = false; fedRelease = false; }
        }
        internal static void Reset() { fedDown = fedRelease = fedSeen = hasTouch = false; fedKeys.Clear(); keysDown.Clear(); current = default(Touch); }

        public static int touchCount { get { return hasTouch ? 1 : 0; } }
        public static Touch[] touches { get { return hasTouch ? new[] { current } : new Touch[0]; } }
        /// <summary>
        /// A fed key is down only for the one frame after PressKey, so GetKey and GetKeyDown agree,
        /// unlike Unity, where GetKey stays true while the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Any other name gives false here, unlike Unity, which throws for a button name its input
        /// settings do not define.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return buttonName == "Cancel" && keysDown.Contains(KeyCode.Escape); }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1080 x 1920 portrait screen, unlike Unity, which reports the real display size.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    // World = camera position + (screen point - screen centre) * (2 * orthographicSize / Screen.height).
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Starts at half the screen height, so with the 1920-pixel screen k is 2 * 960 / 1920 = 1
        /// world unit per pixel; Unity's cameras start at 5.
        /// </summary>
        public float orthographicSize = Screen.height / 2f;

        public static Camera main
        {
            get
            {
                foreach (var g in EngineLoop.AllObjects(false))
                    if (g.tag == "MainCamera") { var c = g.GetComponent<Camera>(); if (c != null && c.enabled) return c; }
                return null;
            }
        }
        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position; float k = UnitsPerPixel;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * k, c.y + (position.y - Screen.height / 2f) * k, c.z + position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position; float k = UnitsPerPixel;
            return new Vector3((position.x - c.x) / k + Screen.width / 2f, (position.y - c.y) / k + Screen.height / 2f, position.z - c.z);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public static void ForceUpdateCanvases() { }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            Vector3 s = cam != null ? cam.WorldToScreenPoint(worldPoint) : worldPoint;
            return new Vector2(s.x, s.y);
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 p = cam != null ? cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f)) : new Vector3(screenPoint.x, screenPoint.y, 0f);
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            float x0 = Math.Min(corners[0].x, corners[2].x), x1 = Math.Max(corners[0].x, corners[2].x);
            float y0 = Math.Min(corners[0].y, corners[2].y), y1 = Math.Max(corners[0].y, corners[2].y);
            return p.x >= x0 && p.x <= x1 && p.y >= y0 && p.y <= y1;
        }
    }

    public enum RuntimePlatform { WindowsEditor = 7, Android = 11 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
        internal static void ResetStatics() { logMessageReceived = null; }

        /// <summary>The folder named by GAME_DATA, or gamedata under the working folder; created.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "gamedata");
                path = Path.GetFullPath(path).TrimEnd('/');
                Directory.CreateDirectory(path);
                return path;
            }
        }
        /// <summary>
        /// Always Android here, unlike Unity, which reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage
        {
            get
            {
                string name = Environment.GetEnvironmentVariable("GAME_LANGUAGE");
                // Taken from GAME_LANGUAGE in any letter case, with English for a missing or
                // unknown name, unlike Unity, which reads the device's language.
                return !string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out SystemLanguage l) ? l : SystemLanguage.English;
            }
        }
        public static void Quit() { EngineLoop.quitRequested = true; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in Phone"; } }
    }

    public static class Debug
    {
        static void Write(LogType type, string prefix, string message, string stackTrace)
        {
            Console.WriteLine(prefix + message);
            Application.RaiseLog(message, stackTrace, type);
        }
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
        public static void Log(object message) { Write(LogType.Log, "Log: ", Text(message), ""); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, "Warning: ", Text(message), ""); }
        public static void LogError(object message) { Write(LogType.Error, "Error: ", Text(message), Environment.StackTrace); }
        public static void LogException(Exception exception) { Write(LogType.Exception, "Exception: ", exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
    }

    // Kept as a JSON object in playerprefs.json under persistentDataPath; re-read when that folder changes.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
        static Dictionary<string, object> Values
        {
            get
            {
                string file = FilePath;
                if (values == null || loadedFrom != file)
                {
                    values = new Dictionary<string, object>();
                    loadedFrom = file;
                    if (File.Exists(file))
                        foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) ?? new Dictionary<string, object>())
                            values[pair.Key] = pair.Value is long l ? (object)(int)l : pair.Value is double d ? (object)(float)d : pair.Value;
                }
                return values;
            }
        }
        internal static void Unload() { values = null; loadedFrom = null; }

        /// <summary>
        /// Every Set writes the whole file at once, unlike Unity, which keeps changes in memory
        /// until Save or quitting.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented)); }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }

    // Loads <program folder>/Resources/<path>.<ext>: png/jpg as Texture2D or Sprite, txt/json/bytes as TextAsset.
    public static class Resources
    {
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            foreach (var ext in imageExtensions)
            {
                if (!File.Exists(basePath + ext)) continue;
                if (systemTypeInstance != typeof(Object) && !systemTypeInstance.IsAssignableFrom(typeof(Texture2D)) && systemTypeInstance != typeof(Sprite)) continue;
                var tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(basePath + ext));
                tex.name = Path.GetFileName(path);
                if (systemTypeInstance != typeof(Sprite)) return tex;
                var sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = tex.name;
                return sprite;
            }
            foreach (var ext in textExtensions)
            {
                if (!File.Exists(basePath + ext) || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) continue;
                return new TextAsset(File.ReadAllBytes(basePath + ext)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}
