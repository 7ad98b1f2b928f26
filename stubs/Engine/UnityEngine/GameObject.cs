// Stand-in for UnityEngine.GameObject: a named holder of components in a hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal string scene_name;
        bool active_self = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            scene_name = Runtime.ActiveSceneName;
            // Every object gets a RectTransform here, whereas Unity gives a plain Transform to
            // objects not built for UI.
            var t = new RectTransform();
            t.Attach(this);
            Runtime.Register(this);
            foreach (var c in components) AddComponent(c);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active_self; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active_self) return false;
                var p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }
        public SceneManagement.Scene scene { get { return new SceneManagement.Scene(scene_name); } }
        /// <summary>
        /// This stub only compares the strings, whereas Unity logs an error when the tag is not
        /// defined.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (active_self == value) return;
            bool was = activeInHierarchy;
            active_self = value;
            bool now = activeInHierarchy;
            if (was != now) Runtime.HierarchyActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return Runtime.AddComponent(this, type, true); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var c in go.transform.children.ToList()) Collect(c.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (var c in components.ToList())
            {
                if (c.destroyed || !(c is MonoBehaviour)) continue;
                MethodInfo m = Runtime.FindMethod(c.GetType(), methodName, value == null ? -1 : 1);
                if (m == null) continue;
                found = true;
                object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
                Runtime.Invoke(c, m, args);
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// A slash in the name is matched literally here, whereas Unity reads it as a path down the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Runtime.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }
}
