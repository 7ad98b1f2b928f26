// Stand-in for UnityEngine.Object: destroyed objects compare equal to null, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Base for engine objects: a destroyed object counts as null in ==, != and bool tests, and
    /// Destroy, Instantiate and the FindObjectOfType calls hand their work to Runtime.
    /// </summary>
    public class Object
    {
        static int next_id = 1;
        readonly int instance_id = next_id++;
        string obj_name = "";
        internal bool destroyed;

        public virtual string name { get { return obj_name; } set { obj_name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return instance_id; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Runtime.ScheduleDestroy(obj, t);
        }
        /// <summary>
        /// A child's whole hierarchy is kept by moving its root here, whereas Unity only accepts
        /// root objects.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.scene_name = Runtime.DontDestroyScene;
        }

        internal virtual void OnDestroyedByEngine() { destroyed = true; }
        internal virtual Object CloneAsset() { return (Object)MemberwiseClone(); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Runtime.Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Runtime.Clone(original, parent); }
        /// <summary>
        /// worldPositionStays is ignored and the copy is parented as if it were false, unlike
        /// Unity, where true keeps the world position.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Runtime.Clone(original, parent); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var o = (T)Runtime.Clone(original, null);
            Transform t = (o as GameObject)?.transform ?? (o as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return o;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var o = (T)Runtime.Clone(original, parent);
            Transform t = (o as GameObject)?.transform ?? (o as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return o;
        }
        public static Object Instantiate(Object original) { return Runtime.Clone(original, null); }
        public static Object Instantiate(Object original, Transform parent) { return Runtime.Clone(original, parent); }
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) { return Runtime.Clone(original, parent); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return Runtime.FindAll(typeof(T), includeInactive).OfType<T>().FirstOrDefault(); }
        public static Object FindObjectOfType(Type type) { return Runtime.FindAll(type, false).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Runtime.FindAll(typeof(T), false).OfType<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { return Runtime.FindAll(type, false).ToArray(); }
    }
}
