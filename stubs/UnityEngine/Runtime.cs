// Stand-in for UnityEngine's player services: Time, Application, Debug, Screen, QualitySettings, RenderSettings, Resources, SystemLanguage.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static float sTime, sDelta, sUnscaledTime, sUnscaledDelta, sTimeScale = 1f, sFixedDelta = 1f / 60f;
        internal static int sFrame;
        internal static bool sInFixed;
        internal static void Reset() { sTime = sDelta = sUnscaledTime = sUnscaledDelta = 0; sTimeScale = 1; sFixedDelta = 1f / 60f; sFrame = 0; sInFixed = false; }
        internal static void Advance(float dt)
        {
            sUnscaledDelta = dt; sUnscaledTime += dt;
            sDelta = dt * sTimeScale; sTime += sDelta;
            sFrame++;
        }
        public static float time => sTime;
        public static float deltaTime => sInFixed ? sFixedDelta : sDelta;
        public static float unscaledTime => sUnscaledTime;
        public static float unscaledDeltaTime => sUnscaledDelta;
        public static float fixedDeltaTime { get => sFixedDelta; set => sFixedDelta = value; }
        public static float timeScale { get => sTimeScale; set => sTimeScale = Math.Max(0, value); }
        public static int frameCount => sFrame;
        /// <summary>
        /// Equals unscaledTime, so it moves only when Advance runs; Unity's reads the real clock
        /// and changes within a frame.
        /// </summary>
        public static float realtimeSinceStartup => sUnscaledTime;
    }

    public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Spanish = 34, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public static class Application
    {
        internal static int sTargetFrameRate = -1;
        public static string persistentDataPath { get { Directory.CreateDirectory(EngineHost.PersistentDataPath); return EngineHost.PersistentDataPath; } }
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static SystemLanguage systemLanguage => EngineHost.SystemLanguage;
        public static int targetFrameRate { get => sTargetFrameRate; set => sTargetFrameRate = value; }
        /// <summary>
        /// Only sets a flag for the host to read; Unity's stops the running player.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
        /// <summary>
        /// Only records the URL; Unity's opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);
    }

    public static class Debug
    {
        /// <summary>
        /// A bad format string, or too few arguments, gives back the raw format instead of
        /// throwing; in Unity the FormatException from string.Format escapes LogFormat.
        /// </summary>
        static string F(string format, object[] args) { try { return string.Format(format, args); } catch (FormatException) { return format; } }
        public static void Log(object message) => EngineHost.Log("Log: " + message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(F(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Log(F(format, args));
        public static void LogWarning(object message) => EngineHost.Log("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(F(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarning(F(format, args));
        public static void LogError(object message) => EngineHost.Log("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(F(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(F(format, args));
        public static void LogException(Exception exception) => EngineHost.Log("Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) EngineHost.Log("Error: Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) EngineHost.Log("Error: Assertion failed: " + message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public struct DisplayInfo
    {
        public int width;
        public int height;
        public string name;
    }

    public sealed class Screen
    {
        static int sWidth = 1920, sHeight = 1080; static bool sFull = true;
        internal static void Reset() { sWidth = EngineHost.DisplayWidth; sHeight = EngineHost.DisplayHeight; sFull = true; }
        public static int width => sWidth;
        public static int height => sHeight;
        public static bool fullScreen { get => sFull; set => sFull = value; }
        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { width = EngineHost.DisplayWidth, height = EngineHost.DisplayHeight, name = "Display" };
        /// <summary>
        /// The new size shows in width and height at once; Unity applies a resolution change only
        /// after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { sWidth = width; sHeight = height; sFull = fullscreen; }
    }

    public sealed class QualitySettings
    {
        internal static int sLevel;
        public static void SetQualityLevel(int index) => sLevel = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => sLevel = index;
        public static int GetQualityLevel() => sLevel;
    }

    public sealed class RenderSettings
    {
        public static Color ambientLight { get; set; } = Color.black;
    }

    public static class Resources
    {
        // TextAssets come from <app>/Resources/<path>.<ext>; other assets from EngineHost.RegisterResource, else a blank placeholder.
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var ta = LoadText(path);
                if (ta != null) return ta;
            }
            if (EngineHost.sResources.TryGetValue(path, out var o) && o && type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            // A path with no resource gets a placeholder that is cached under that path, where
            // Unity's Resources.Load returns null.
            var blank = Blank(type, path);
            if (blank != null) EngineHost.sResources[path] = blank;
            return blank;
        }
        static TextAsset LoadText(string path)
        {
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
                if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full))
                    return new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(full) };
            return null;
        }
        static Object Blank(Type type, string path)
        {
            var name = Path.GetFileName(path);
            if (type == typeof(GameObject) || type == typeof(Object)) return EngineHost.BuildAsset(() => new GameObject(name));
            if (type.IsAbstract || typeof(Component).IsAssignableFrom(type)) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) { var so = ScriptableObject.CreateInstance(type); so.name = name; return so; }
            try { var o = (Object)Activator.CreateInstance(type, true); o.name = name; return o; }
            catch (MissingMethodException) { return null; }
        }
    }
}
