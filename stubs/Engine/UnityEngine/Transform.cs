// Stand-in for UnityEngine.Transform and RectTransform: hierarchy, sibling order and plain TRS maths.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parent_t;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parent_t; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parent_t)) return;
            bool was = go.activeInHierarchy;
            Vector3 wp = position; Quaternion wr = rotation;
            parent_t?.children.Remove(this);
            parent_t = p;
            p?.children.Add(this);
            if (p == null) go.scene_name = Runtime.ActiveSceneName;
            if (worldPositionStays) { position = wp; rotation = wr; }
            bool now = go.activeInHierarchy;
            if (was != now) Runtime.HierarchyActiveChanged(go, now);
        }
        public Transform root { get { var t = this; while (t.parent_t != null) t = t.parent_t; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// A root always reports 0 here, and SetSiblingIndex leaves a root where it is, unlike
        /// Unity, where root objects keep an order among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() { return parent_t == null ? 0 : parent_t.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parent_t == null) return;
            var l = parent_t.children;
            l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        /// <summary>
        /// Only direct children are matched, by exact name, while Unity's Find also takes a path
        /// such as "a/b" to reach deeper descendants.
        /// </summary>
        public Transform Find(string n) { return children.FirstOrDefault(c => c.name == n); }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Vector3 lossyScale { get { return parent_t == null ? localScale : Vector3.Scale(parent_t.lossyScale, localScale); } }
        public Quaternion rotation
        {
            get { return parent_t == null ? localRotation : parent_t.rotation * localRotation; }
            set { localRotation = parent_t == null ? value : Quaternion.Inverse(parent_t.rotation) * value; }
        }
        public Vector3 position
        {
            get { return parent_t == null ? localPosition : parent_t.TransformPoint(localPosition); }
            set { localPosition = parent_t == null ? value : parent_t.InverseTransformPoint(value); }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void LookAt(Vector3 target) { rotation = Quaternion.LookRotation(target - position); }
        public void LookAt(Transform target) { LookAt(target.position); }
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        /// <summary>
        /// There are no anchors: anchoredPosition is only localPosition's x and y, and rect's size
        /// is sizeDelta alone, while Unity measures both from the anchors and the parent's rect.
        /// </summary>
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
    }
}
