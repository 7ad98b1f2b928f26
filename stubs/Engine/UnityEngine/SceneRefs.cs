// Stand-in for what Unity's scene and prefab serialization does: Inspector references and Instantiate copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Imitates scene loading and Instantiate. Fill gives each unset serialized reference of a game
    /// component an object. Clone copies a GameObject tree with activation held back until the
    /// copied fields are set, then sends the activation messages.
    /// </summary>
    internal static class SceneRefs
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Stack<Component> filling = new Stack<Component>();

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        static IEnumerable<FieldInfo> GameFields(Type type)
        {
            for (Type t = type; t != null && !Runtime.IsEngineType(t); t = t.BaseType)
                foreach (var f in t.GetFields(Declared)) yield return f;
        }

        static bool IsAsset(Type t)
        {
            return t == typeof(Sprite) || t == typeof(Texture2D) || t == typeof(Texture) || t == typeof(AudioClip) || t == typeof(GUISkin);
        }

        static bool Fillable(Type t)
        {
            return t == typeof(GameObject) || IsAsset(t) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
        }

        // A loaded scene hands each serialized reference its object: here a new child, a blank asset or the scene's singleton.
        internal static void Fill(Component c)
        {
            if (Runtime.IsEngineType(c.GetType())) return;
            filling.Push(c);
            try
            {
                foreach (var f in GameFields(c.GetType()))
                {
                    // An empty list is unset too: the scene's list replaces what the initializer made.
                    object v = f.GetValue(c);
                    if (!IsSerialized(f) || f.IsDefined(typeof(HideInInspector)) || (v != null && !(v is ICollection e && e.Count == 0))) continue;
                    Type ft = f.FieldType;
                    if (typeof(UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(c, Activator.CreateInstance(ft, true));
                    else if (Fillable(ft)) f.SetValue(c, Make(ft, c, f.Name));
                    else if (ft.IsArray && Fillable(ft.GetElementType()))
                    {
                        var a = Array.CreateInstance(ft.GetElementType(), 1);
                        a.SetValue(Make(ft.GetElementType(), c, f.Name), 0);
                        f.SetValue(c, a);
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && Fillable(ft.GetGenericArguments()[0]))
                    {
                        var l = (IList)Activator.CreateInstance(ft);
                        l.Add(Make(ft.GetGenericArguments()[0], c, f.Name));
                        f.SetValue(c, l);
                    }
                }
            }
            finally { filling.Pop(); }
        }

        static object Make(Type t, Component owner, string name)
        {
            if (t == typeof(Sprite)) return Sprite.Blank(name);
            if (t == typeof(Texture2D) || t == typeof(Texture)) return new Texture2D(4, 4) { name = name };
            if (t == typeof(AudioClip)) return new AudioClip { name = name };
            if (t == typeof(GUISkin)) return new GUISkin { name = name };
            if (!Runtime.IsEngineType(t))
            {
                var parent = filling.FirstOrDefault(p => t.IsInstanceOfType(p));
                if (parent != null) return parent;
                var single = Singleton(t);
                if (single != null) return single;
            }
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            if (t == typeof(GameObject)) return go;
            if (typeof(Transform).IsAssignableFrom(t)) return go.transform;
            return go.GetComponent(t) ?? go.AddComponent(t);
        }

        static Object Singleton(Type t)
        {
            for (Type b = t; b != null; b = b.BaseType)
            {
                var p = b.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
                if (p != null && t.IsAssignableFrom(p.PropertyType)) { var v = p.GetValue(null) as Object; return v ? v : null; }
            }
            return null;
        }

        // ------------------------------------------------------------ Instantiate
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject || original is Component)
            {
                GameObject src = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                Runtime.suspend_activation++;
                GameObject copy;
                try
                {
                    copy = CopyTree(src, map);
                    copy.name = src.name + "(Clone)";
                    foreach (var kv in map.ToList())
                        if (kv.Key is Component sc) CopyFields(sc, (Component)kv.Value, map);
                    copy.transform.SetParent(parent, false);
                }
                finally { Runtime.suspend_activation--; }
                if (copy.activeInHierarchy) Runtime.HierarchyActiveChanged(copy, true);
                return original is GameObject ? copy : map[original];
            }
            return original.CloneAsset();
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components.Skip(1).Where(c => !c.destroyed))
                map[c] = Runtime.AddComponent(go, c.GetType(), false);
            foreach (var child in src.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabled = sb.enabled;
            for (Type t = src.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = Runtime.IsEngineType(t);
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsStatic || f.IsLiteral) continue;
                    if (t == typeof(Transform) && f.FieldType != typeof(Vector3) && f.FieldType != typeof(Quaternion)) continue;
                    if (!engine && !(IsSerialized(f) && Serializable(f.FieldType))) continue;
                    if (f.IsInitOnly && !engine) continue;
                    if (f.IsInitOnly) { CopyInto(f.GetValue(src), f.GetValue(dst), map); continue; }
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (Runtime.IsEngineType(t) && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType;
        }

        static void CopyInto(object src, object dst, Dictionary<Object, Object> map)
        {
            if (src is IList sl && dst is IList dl && !dl.IsFixedSize) { dl.Clear(); foreach (var e in sl) dl.Add(CopyValue(e, map, 1)); }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (t.IsValueType || v is string || v is Delegate) return v;
            // Serialized UnityEvents are not copied: the clone gets a new empty event, whereas
            // Unity's Instantiate keeps persistent listeners.
            if (v is UnityEventBase) return Activator.CreateInstance(t, true);
            if (depth > 7) return null;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList l && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in l) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false) && !Runtime.IsEngineType(t)) return v;
            var copy = Activator.CreateInstance(t, true);
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                foreach (var f in b.GetFields(Declared))
                    if (!f.IsStatic && !f.IsLiteral) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
            return copy;
        }
    }

    internal static partial class Runtime
    {
        internal static Object Clone(Object original, Transform parent) { return SceneRefs.Clone(original, parent); }
    }
}
