// Stand-in for Unity's player loop: object registry, lifecycle messages, coroutines, Invoke, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static partial class Runtime
    {
        /// <summary>
        /// Runs the imitated player loop. Frame advances time, sends Start, Update, LateUpdate and
        /// OnGUI by reflection, steps coroutines, Invokes and tweens, and ends with queued
        /// destroys. AddComponent, activation changes and DestroyNow send Awake, OnEnable,
        /// OnDisable and OnDestroy as they happen.
        /// </summary>
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        internal static string ActiveSceneName = "";
        internal static bool InFrame;
        /// <summary>While the coroutines waiting for the end of the frame run: the frame is drawn.</summary>
        internal static bool EndOfFrame;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly Dictionary<(Type, string, int), MethodInfo> method_cache = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static IEnumerable<GameObject> AllGameObjects() { return objects.Where(g => !g.destroyed).ToList(); }
        internal static IEnumerable<GameObject> Roots() { return AllGameObjects().Where(g => g.transform.parent == null); }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var g in AllGameObjects())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) { yield return g; continue; }
                foreach (var c in g.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static bool IsEngineType(Type t) { return t.Assembly == typeof(Runtime).Assembly; }

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (method_cache.TryGetValue(key, out var found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
                m = t.GetMethods(Declared).FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition &&
                    (argc < 0 ? x.GetParameters().Length <= 1 : x.GetParameters().Length == argc));
            method_cache[key] = m;
            return m;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        internal static void Message(Behaviour b, string name, params object[] args)
        {
            if (b.destroyed || !(b is MonoBehaviour)) return;
            var m = FindMethod(b.GetType(), name, args.Length);
            if (m == null) return;
            object r = Invoke(b, m, args.Length == 0 ? null : args);
            if (r is IEnumerator e && name == "Start") StartCoroutine((MonoBehaviour)b, e);
        }

        // ---------------------------------------------------------------- components
        internal static int suspend_activation;

        internal static Component AddComponent(GameObject go, Type type, bool fill)
        {
            // RequireComponent types are added only when fill is set, and Instantiate copies pass
            // false, whereas Unity adds them on every AddComponent.
            if (fill) foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t, fill);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(go);
            if (c is Behaviour b) behaviours.Add(b);
            if (fill) SceneRefs.Fill(c);
            if (suspend_activation == 0 && go.activeInHierarchy && c is Behaviour bb) Activate(bb);
            return c;
        }

        static void Activate(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Message(b, "Awake"); }
            if (b.enabled && !b.enable_called && b.go.activeInHierarchy && !b.destroyed) { b.enable_called = true; Message(b, "OnEnable"); }
        }

        static void Deactivate(Behaviour b)
        {
            if (!b.enable_called) return;
            b.enable_called = false;
            Message(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (value) Activate(b); else Deactivate(b);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool now)
        {
            if (suspend_activation > 0) return;
            ActivateTree(go, now);
        }

        // The object whose activeSelf changed, then its children that follow it.
        static void ActivateTree(GameObject go, bool now, bool root = true)
        {
            if (go.destroyed || (!root && !go.activeSelf)) return;
            if (now != go.activeInHierarchy) return;
            foreach (var c in go.components.ToList())
            {
                if (!(c is Behaviour b) || b.destroyed) continue;
                if (now) Activate(b);
                else { Deactivate(b); if (b is MonoBehaviour mb) StopAllCoroutines(mb); }
            }
            foreach (var t in go.transform.children.ToList()) ActivateTree(t.gameObject, now, false);
        }

        // ---------------------------------------------------------------- destroy
        class PendingDestroy { public Object obj; public float at; }
        static readonly List<PendingDestroy> destroy_queue = new List<PendingDestroy>();

        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroy_queue.Add(new PendingDestroy { obj = obj, at = Time.time + t });
            // Outside Frame a zero-delay Destroy takes effect at once, where Unity waits until the
            // end of the current frame.
            if (!InFrame && t <= 0) ProcessDestroyQueue();
        }

        static void ProcessDestroyQueue()
        {
            var due = destroy_queue.Where(p => p.at <= Time.time).ToList();
            foreach (var p in due) { destroy_queue.Remove(p); if (p.obj) DestroyNow(p.obj); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                CollectTree(go, all);
                foreach (var g in all) foreach (var c in g.components.OfType<Behaviour>().ToList()) Deactivate(c);
                foreach (var g in all) foreach (var c in g.components.OfType<Behaviour>().ToList()) EndBehaviour(c);
                go.transform.parent?.children.Remove(go.transform);
                foreach (var g in all)
                {
                    foreach (var c in g.components) c.destroyed = true;
                    g.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b) { Deactivate(b); EndBehaviour(b); }
                c.destroyed = true;
                c.go?.components.Remove(c);
            }
            else obj.OnDestroyedByEngine();
        }

        static void EndBehaviour(Behaviour b)
        {
            if (b.destroyed) return;
            if (b is MonoBehaviour mb) { StopAllCoroutines(mb); CancelInvoke(mb, null); }
            if (b.awoken) Message(b, "OnDestroy");
            b.destroyed = true;
            behaviours.Remove(b);
        }

        static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var t in go.transform.children) CollectTree(t.gameObject, all);
        }

        // ---------------------------------------------------------------- frame
        internal static void Frame()
        {
            // No FixedUpdate message or physics step is run in this loop, unlike Unity's.
            InFrame = true;
            try
            {
                Time.Advance();
                SceneManagement.SceneManager.ProcessPending();
                foreach (var b in behaviours.ToList())
                    if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Message(b, "Start"); }
                LayOut();
                foreach (var b in behaviours.ToList())
                    if (b.started && b.isActiveAndEnabled && !b.destroyed) Message(b, "Update");
                StepCoroutines(false);
                RunInvokes();
                DG.Tweening.DOTween.Step();
                foreach (var b in behaviours.ToList())
                    if (b.started && b.isActiveAndEnabled && !b.destroyed) Message(b, "LateUpdate");
                LayOut();
                foreach (var b in behaviours.ToList())
                    if (b.started && b.isActiveAndEnabled && !b.destroyed) Message(b, "OnGUI");
                EndOfFrame = true;
                try { StepCoroutines(true); } finally { EndOfFrame = false; }
                ProcessDestroyQueue();
            }
            finally { InFrame = false; }
        }

        static void LayOut()
        {
            // ContentSizeFitters are fitted here twice a frame, after Start and after LateUpdate,
            // in place of Unity's layout rebuild just before rendering.
            foreach (var f in behaviours.OfType<UI.ContentSizeFitter>().ToList())
                if (f.awoken && f.isActiveAndEnabled && !f.destroyed) f.Fit();
        }

        internal static void Broadcast(string message, object arg)
        {
            foreach (var b in behaviours.ToList())
                if (b.awoken && b.isActiveAndEnabled) Message(b, message, arg);
        }

        // ---------------------------------------------------------------- invoke
        class Invocation { public MonoBehaviour target; public string method; public float at, repeat; }
        static readonly List<Invocation> invokes = new List<Invocation>();

        internal static void ScheduleInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { target = mb, method = method, at = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            invokes.RemoveAll(i => i.target == mb && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            return invokes.Any(i => ReferenceEquals(i.target, mb) && i.method == method);
        }
        static void RunInvokes()
        {
            foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
            {
                if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                if (!i.target) { invokes.Remove(i); continue; }
                var m = FindMethod(i.target.GetType(), i.method, 0);
                if (m != null) Invoke(i.target, m, null);
            }
        }
    }
}
