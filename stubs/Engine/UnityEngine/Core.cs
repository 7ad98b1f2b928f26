// Stand-in for Unity's static services: Time, Debug, PlayerPrefs, Application, Screen, SystemInfo, Input, attributes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float frame_time, last_frame_time;
        internal static float skipped;
        /// <summary>
        /// timeScale is only stored: time and deltaTime stay unscaled, where Unity scales both by
        /// it.
        /// </summary>
        public static float timeScale = 1f;
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds + skipped; } }
        public static float time { get { return frame_time; } }
        public static float deltaTime { get; private set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            last_frame_time = frame_time;
            frame_time = realtimeSinceStartup;
            deltaTime = Math.Max(1e-4f, frame_time - last_frame_time);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception e)
        {
            EngineLoop.Exceptions.Add(e);
            Write(LogType.Exception, e.ToString());
        }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }

        static void Write(LogType type, object message)
        {
            string s = message == null ? "Null" : message.ToString();
            lock (Console.Out) Console.Out.WriteLine(type == LogType.Log || type == LogType.Warning ? s : type + ": " + s);
            Application.RaiseLog(s, type);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }
        /// <summary>
        /// Each set rewrites the whole file at once, where Unity keeps changes in memory until Save
        /// or quitting.
        /// </summary>
        static void Set(string key, object v) { Values[key] = JsonSerializer.SerializeToElement(v); Save(); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int i) ? i : defaultValue;
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            // Only the JSON kind is checked, so a key saved with SetInt reads back here, where
            // Unity gives the default for a key stored as another type.
            return Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
        // The data folder changed (a new run of the tests): read the prefs of the new folder.
        internal static void Reload() { values = null; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace is always passed empty, where Unity fills it in.
        /// </summary>
        internal static void RaiseLog(string s, LogType type) { logMessageReceived?.Invoke(s, "", type); }

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }
        public static bool isEditor { get { return true; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get; internal set; } = true;
        public static string identifier { get { return Environment.GetEnvironmentVariable("GAME_APP_IDENTIFIER") ?? "com.example.game"; } }
        public static string version { get { return "1.0.0"; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        /// <summary>
        /// Starts at 30, where Unity's default is -1.
        /// </summary>
        public static int targetFrameRate { get; set; } = 30;

        public static string DataDir
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(d)) d = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(d);
                return d;
            }
        }
        public static string persistentDataPath { get { return DataDir; } }
        public static string streamingAssetsPath { get { return Path.Combine(DataDir, "StreamingAssets"); } }
        public static string dataPath { get { return Path.Combine(DataDir, "Data"); } }
        /// <summary>
        /// Only sets a flag for the loop, where Unity ignores Quit in the editor, which isEditor
        /// here claims to be.
        /// </summary>
        public static void Quit() { EngineLoop.QuitRequested = true; }
        /// <summary>
        /// Only logs the address: no browser is opened, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// Setting width or height just stores the number; in Unity these are read-only and follow
        /// the real screen.
        /// </summary>
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static float dpi { get { return 320f; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }
    public static class SystemInfo
    {
        public static float batteryLevel { get { return -1f; } }
        public static BatteryStatus batteryStatus { get { return BatteryStatus.Unknown; } }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string deviceUniqueIdentifier { get { return "editor-" + Environment.MachineName; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceType { get { return "Null"; } }
        public static string graphicsDeviceVendor { get { return "None"; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static bool graphicsMultiThreaded { get { return false; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static int maxTextureSize { get { return 8192; } }
        public static string npotSupport { get { return "Full"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static OperatingSystemFamily operatingSystemFamily { get { return OperatingSystemFamily.Linux; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int processorFrequency { get { return 0; } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsAudio { get { return true; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsVibration { get { return false; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119, F1 = 282 }
    public static class Input
    {
        // Keys and mouse buttons the host or a test presses for the next frame.
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static readonly HashSet<int> MouseButtonsDown = new HashSet<int>();
        public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return MouseButtonsDown.Contains(button); }
        public static readonly Gyroscope gyro = new Gyroscope();
    }

    // The device's gyroscope: its attitude is what the host or a test sets (the phone lying flat by default).
    public class Gyroscope
    {
        public bool enabled;
        public Quaternion attitude = Quaternion.identity;
    }

    public class TouchScreenKeyboard
    {
        public static bool visible { get { return false; } }
    }
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
        /// <summary>
        /// Always null, as if no asset existed, where Unity loads from Resources folders.
        /// </summary>
        public static T Load<T>(string path) where T : Object { return null; }
    }

    // ------------------------------------------------------------------ attributes
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
}
