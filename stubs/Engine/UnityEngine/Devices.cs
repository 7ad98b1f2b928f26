// Stand-in for Unity's Camera, AudioSource, Animation, IMGUI (draws nothing) and the Android Java bridge (not Android here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Color backgroundColor = Color.black;
        float? fixed_aspect;
        public float aspect { get { return fixed_aspect ?? (float)Screen.width / Screen.height; } set { fixed_aspect = value; } }
        public void ResetAspect() { fixed_aspect = null; }
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        // A pinhole camera looking down its own +z.
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Math.Abs(l.z) < 1e-6f) l.z = 1e-6f;
            return new Vector3(0.5f + l.x / (l.z * h * aspect) * 0.5f, 0.5f + l.y / (l.z * h) * 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var l = new Vector3((v.x - 0.5f) * 2f * v.z * h * aspect, (v.y - 0.5f) * 2f * v.z * h, v.z);
            return transform.TransformPoint(l);
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        // A clip plays for its length, or on and on when it loops.
        float started = float.NaN;
        public bool isPlaying { get { return clip != null && !float.IsNaN(started) && (loop || Time.time - started < clip.length); } }
        /// <summary>
        /// Play makes no sound and only records Time.time, which isPlaying compares with
        /// clip.length; volume is never read.
        /// </summary>
        public void Play() { started = Time.time; }
        public void Stop() { started = float.NaN; }
        /// <summary>
        /// Pause forgets the start time exactly as Stop does, so a later Play starts from the
        /// beginning, whereas Unity keeps the playback position of a paused source.
        /// </summary>
        public void Pause() { started = float.NaN; }
    }

    public class AnimationState
    {
        public string name;
        public float normalizedTime, speed = 1f;
    }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip = new AnimationClip { name = "clip" };
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationState this[string name]
        {
            get
            {
                // An unknown name creates and stores a new state here, whereas Unity's indexer
                // returns null for a name that has no state.
                if (!states.TryGetValue(name, out var s)) states[name] = s = new AnimationState { name = name };
                return s;
            }
        }
        /// <summary>
        /// isPlaying stays true from Play until Stop, whereas Unity clears it on its own once a
        /// clip that does not loop reaches its end.
        /// </summary>
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = true; return true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// Sample does nothing here, whereas Unity applies the current state of its animations to
        /// the object.
        /// </summary>
        public void Sample() { }
    }
    public class AnimationClip : Object { }

    // ------------------------------------------------------------------ IMGUI: nothing is drawn, buttons are never pressed.
    public class GUIStyleState { public Texture2D background; }
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public bool richText;
        public bool wordWrap;
        public int fontSize;
        public TextAnchor alignment;
        public GUIStyle() { }
        /// <summary>
        /// Only these four settings are copied, and the eight style states start fresh with no
        /// background, whereas Unity's copy constructor copies the whole style.
        /// </summary>
        public GUIStyle(GUIStyle other) { richText = other.richText; fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap; }
    }
    public sealed class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle(), button = new GUIStyle(), toggle = new GUIStyle(), textArea = new GUIStyle(), textField = new GUIStyle(), box = new GUIStyle();
    }
    public sealed class GUILayoutOption { }
    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static Color contentColor = Color.white;
        public static Color color = Color.white;
        public static bool changed;
        public static bool enabled = true;
    }
    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
    }

    // ------------------------------------------------------------------ Android Java bridge: this is not Android.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        protected AndroidJavaObject() { }
        // A Java object asked for is another plain object; any other answer is the default value.
        static T Answer<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default(T); }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Answer<T>(); }
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(); }
        public T Get<T>(string fieldName) { return Answer<T>(); }
        public T GetStatic<T>(string fieldName) { return Answer<T>(); }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
