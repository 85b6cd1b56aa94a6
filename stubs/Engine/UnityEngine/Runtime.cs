// Stand-in for UnityEngine's runtime services: Time, yield instructions, scenes, Debug, PlayerPrefs,
// Application, Resources, Input, Screen and SystemInfo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
        public static bool inFixedTimeStep { get; internal set; }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime;
        readonly float until;
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        Action<AsyncOperation> completedHandlers;
        public bool isDone { get; private set; }
        /// <summary>
        /// Progress here is only 0 before Complete and 1 after it. Unity reports fractions while
        /// loading and holds at 0.9 while allowSceneActivation is false.
        /// </summary>
        public float progress => isDone ? 1 : 0;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else completedHandlers += value; }
            remove => completedHandlers -= value;
        }
        internal void Complete() { isDone = true; completedHandlers?.Invoke(this); }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Log lines go to standard output.</summary>
    public static class Debug
    {
        public static event Action<string, string, LogType> Logged;
        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Logged?.Invoke(text, Environment.StackTrace, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e);
        public static void Assert(bool condition, object message = null) { if (!condition) Write(LogType.Assert, message ?? "Assertion failed"); }
        /// <summary>
        /// DrawLine and DrawRay draw nothing. Unity shows them in the Scene view for the given
        /// duration.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b, Color color = default, float duration = 0, bool depthTest = true) { }
        public static void DrawRay(Vector3 a, Vector3 dir, Color color = default, float duration = 0, bool depthTest = true) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
    }

    /// <summary>Kept in a JSON file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var e in Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        values[e.Name] = e.Value.Type == Newtonsoft.Json.Linq.JTokenType.Integer ? (object)(int)e.Value
                            : e.Value.Type == Newtonsoft.Json.Linq.JTokenType.Float ? (float)e.Value : (string)e.Value;
                return values;
            }
        }
        /// <summary>Forgets the values read, so that the next read comes from the file of the current persistentDataPath.</summary>
        public static void Reload() => values = null;
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, Newtonsoft.Json.JsonConvert.SerializeObject(Values));
        }
        /// <summary>
        /// Every Set writes the whole file to disk at once. Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) ? v is float f ? f : v is int i ? i : defaultValue : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
    }

    public enum RuntimePlatform { WindowsEditor, OSXPlayer, WindowsPlayer, LinuxPlayer, Android, IPhonePlayer }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "pool-player");
        public static string identifier { get; set; } = "com.game.pool";
        public static string version { get; set; } = "1.2.0";
        public static string installerName => "host";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isPlaying => true;
        public static event Action<string, string, LogType> logMessageReceived
        {
            add => Debug.Logged += (c, s, t) => value(c, s, t);
            // Both remove accessors are empty, so a handler stays subscribed to Debug.Logged. In
            // Unity, -= unsubscribes it.
            remove { }
        }
        public static event Action<string, string, LogType> logMessageReceivedThreaded
        {
            add => Debug.Logged += (c, s, t) => value(c, s, t);
            remove { }
        }
        public static event Action quitting;
        /// <summary>
        /// Only prints the URL. Unity opens it in the browser or in a matching app.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit() { Engine.QuitRequested = true; quitting?.Invoke(); }
    }

    /// <summary>Answers from a registry that the host fills.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();
        static readonly List<Object> assets = new List<Object>();
        public static void Register(string path, Object asset) { registry[path] = asset; assets.Add(asset); }
        public static T Load<T>(string path) where T : Object => registry.TryGetValue(path, out var o) ? o as T ?? (o as GameObject)?.GetComponent<T>() : null;
        public static Object Load(string path) => registry.TryGetValue(path, out var o) ? o : null;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            assets.OfType<T>().Concat(Engine.FindAll<T>(true)).Distinct().ToArray();
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119, Mouse0 = 323 }

    /// <summary>Keys and the pointer as the host presses them; a press lasts one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly HashSet<int> mouseDown = new HashSet<int>(), mouseUp = new HashSet<int>();
        public static Vector3 mousePosition { get; set; }
        public static bool anyKeyDown => down.Count > 0 || mouseDown.Count > 0;
        public static void Press(KeyCode key) { down.Add(key); up.Add(key); }
        public static void PressMouse(int button, bool pressed)
        {
            if (pressed) mouseDown.Add(button);
            else mouseUp.Add(button);
        }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int b) => mouseDown.Contains(b);
        public static bool GetMouseButtonUp(int b) => mouseUp.Contains(b);
        internal static void EndFrame() { down.Clear(); up.Clear(); mouseDown.Clear(); mouseUp.Clear(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class SystemInfo
    {
        /// <summary>The host sets the device id.</summary>
        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName;
    }

    /// <summary>
    /// Does nothing. Unity vibrates the device on handhelds.
    /// </summary>
    public static class Handheld { public static void Vibrate() { } }

    /// <summary>The system clipboard: kept in memory.</summary>
    public class TextEditor
    {
        public static string clipboard { get; private set; }
        public string text = "";
        public void SelectAll() { }
        public void Copy() => clipboard = text;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        internal static Scene active;
        internal static readonly List<Scene> loaded = new List<Scene>();
        internal static readonly Scene dontDestroy = new Scene("DontDestroyOnLoad");
        public string name { get; }
        internal Scene(string name) { this.name = name; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => Scene.active;
        public static void LoadScene(string name) => Engine.QueueLoad(name, false, null);
        public static void LoadScene(string name, LoadSceneMode mode) => Engine.QueueLoad(name, mode == LoadSceneMode.Additive, null);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation { sceneName = name };
            Engine.QueueLoad(name, mode == LoadSceneMode.Additive, op);
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string name)
        {
            var op = new AsyncOperation { sceneName = name };
            Engine.QueueLoad(null, true, op);
            return op;
        }
    }
}
