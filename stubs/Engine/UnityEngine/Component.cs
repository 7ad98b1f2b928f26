// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (lifecycle driven by Runtime).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal void Attach(GameObject g) { go = g; g.components.Add(this); }

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string t) { return go.CompareTag(t); }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public void SendMessage(string methodName) { go.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        bool is_enabled = true;
        internal bool awoken, enable_called, started;

        public bool enabled
        {
            get { return is_enabled; }
            set
            {
                if (is_enabled == value) return;
                is_enabled = value;
                if (go != null && go.activeInHierarchy && awoken) Runtime.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled { get { return is_enabled && go != null && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = Runtime.FindMethod(GetType(), methodName, 0);
            var co = StartCoroutine((IEnumerator)m.Invoke(this, null));
            if (co != null) co.method = methodName;
            return co;
        }
        public void StopCoroutine(Coroutine routine) { Runtime.StopCoroutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { Runtime.StopCoroutine(this, routine); }
        public void StopCoroutine(string methodName) { Runtime.StopCoroutine(this, methodName); }
        public void StopAllCoroutines() { Runtime.StopAllCoroutines(this); }
        public void Invoke(string methodName, float time) { Runtime.ScheduleInvoke(this, methodName, time, -1f); }
        public void CancelInvoke() { Runtime.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Runtime.CancelInvoke(this, methodName); }
        public bool IsInvoking(string methodName) { return Runtime.IsInvoking(this, methodName); }
        public static void print(object message) { Debug.Log(message); }
    }
}
