// Stand-in for Unity's engine services: Time, Input (+ Touch, TouchPhase, KeyCode), PlayerPrefs,
// Application (+ LogCallback), Debug, LogType and UnityEngine.SceneManagement (Scene, SceneManager).
// Host-only additions: Input.SetKey/PressKey/SetTouch/ClearInput, Application.SetPersistentDataPath, Debug.Quiet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static float m_DeltaTime, m_UnscaledDeltaTime, m_Time, m_UnscaledTime;
        internal static bool m_InFixedStep;
        static float m_TimeScale = 1f;

        public static float deltaTime => m_InFixedStep ? fixedDeltaTime : m_DeltaTime;
        public static float unscaledDeltaTime => m_UnscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => m_Time;
        public static float unscaledTime => m_UnscaledTime;
        /// <summary>
        /// This is the same per-frame value as unscaledTime and doesn't advance within a frame;
        /// Unity reads the real clock on each call.
        /// </summary>
        public static float realtimeSinceStartup => m_UnscaledTime;
        public static float timeScale { get => m_TimeScale; set => m_TimeScale = Math.Max(0f, value); }
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            m_DeltaTime = m_UnscaledDeltaTime = m_Time = m_UnscaledTime = 0f;
            m_InFixedStep = false;
            m_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(),
            release = new HashSet<KeyCode>();
        static bool touchActive;
        static Touch touch;

        /// <summary>
        /// This setting is stored but has no effect here, because only one finger is modelled.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>
        /// Only button 0 can be pressed, and it is driven by the single touch; Unity reports the
        /// real mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && touchActive && touch.phase != TouchPhase.Ended;
        public static Vector3 mousePosition => touch.position;

        /// <summary>
        /// With a single modelled finger, this is always 0 or 1.
        /// </summary>
        public static int touchCount => touchActive ? 1 : 0;
        public static Touch[] touches => touchActive ? new[] { touch } : new Touch[0];
        public static Touch GetTouch(int index)
        {
            if (!touchActive || index != 0) throw new ArgumentException("Index out of bounds.");
            return touch;
        }

        // ---- host API (stand-in only) ----

        /// Holds or releases a key; GetKeyDown is true for the frame after the press.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            else if (!pressed) held.Remove(key);
        }

        /// Presses a key for one frame: down during the next frame, released after it.
        public static void PressKey(KeyCode key)
        {
            SetKey(key, true);
            release.Add(key);
        }

        /// One finger: down=true starts (Began) or moves (Moved/Stationary) the touch; down=false ends it (Ended for one frame).
        /// Mouse button 0 follows the finger.
        public static void SetTouch(bool pressed, Vector2 position)
        {
            if (pressed)
            {
                if (!touchActive || touch.phase == TouchPhase.Ended)
                {
                    touchActive = true;
                    touch = new Touch { fingerId = 0, position = position, phase = TouchPhase.Began };
                }
                else if (position != touch.position)
                {
                    touch.position = position;
                    if (touch.phase != TouchPhase.Began) touch.phase = TouchPhase.Moved;
                }
            }
            else if (touchActive)
            {
                touch.position = position;
                touch.phase = TouchPhase.Ended;
            }
        }

        public static void ClearInput()
        {
            held.Clear(); down.Clear(); release.Clear();
            touchActive = false;
            touch = default;
        }

        /// Called by the loop after every frame: one-frame flags are dropped, touch phases advance.
        internal static void EndFrame()
        {
            down.Clear();
            foreach (var k in release) held.Remove(k);
            release.Clear();
            if (touchActive)
            {
                if (touch.phase == TouchPhase.Ended) { touchActive = false; touch = default; }
                else touch.phase = TouchPhase.Stationary;
            }
        }
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        /// <summary>
        /// Prefs live in a JSON file under persistentDataPath, not in Unity's platform store.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Store Data
        {
            get
            {
                if (store != null) return store;
                store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                return store;
            }
        }

        internal static void Reload() => store = null;

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Every set and delete writes the file at once; Unity writes only on Save or at quit.
        /// </summary>
        public static void SetInt(string key, int value) { DeleteKey(key, false); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { DeleteKey(key, false); Data.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { DeleteKey(key, false); Data.strings[key] = value; Save(); }
        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
        public static void DeleteKey(string key) => DeleteKey(key, true);
        static void DeleteKey(string key, bool save)
        {
            Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key);
            if (save) Save();
        }
        public static void DeleteAll() { store = new Store(); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string dataPath;
        static readonly List<LogCallback> callbacks = new List<LogCallback>();

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    var env = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                    // The path comes from PERSISTENT_DATA_PATH or falls back to a .save folder in
                    // the working directory; Unity uses a per-platform user folder.
                    dataPath = string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), ".save") : env;
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
        }

        /// Host API (stand-in only): points persistentDataPath somewhere else and reloads PlayerPrefs from there.
        public static void SetPersistentDataPath(string path)
        {
            dataPath = path;
            PlayerPrefs.Reload();
        }

        /// <summary>
        /// This only logs the URL; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        [Obsolete("Application.RegisterLogCallback is deprecated.")]
        public static void RegisterLogCallback(LogCallback handler)
        {
            if (handler != null) callbacks.Add(handler);
        }

        internal static void ClearLogCallbacks() => callbacks.Clear();

        internal static void Dispatch(string condition, string stackTrace, LogType type)
        {
            foreach (var cb in callbacks.ToArray())
            {
                try { cb(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine("Exception in log callback: " + e); }
            }
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// Host API (stand-in only): true stops printing to the console; callbacks still run.
        public static bool Quiet;

        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception)
            => Emit(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        /// <summary>
        /// Break, DrawRay and DrawLine do nothing here; in Unity, Break pauses the editor and the
        /// draw calls show lines in the Scene view.
        /// </summary>
        public static void Break() { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        static void Write(object message, LogType type)
            => Emit(message == null ? "Null" : message.ToString(), new System.Diagnostics.StackTrace(2, false).ToString(), type);

        static void Emit(string text, string stackTrace, LogType type)
        {
            if (!Quiet)
            {
                if (type == LogType.Log) Console.WriteLine(text);
                else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ") + text);
            }
            Application.Dispatch(text, stackTrace, type);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = EngineHost.ActiveSceneName };
        public static void LoadScene(string sceneName) => EngineHost.RequestSceneLoad(sceneName);
    }
}
