// Stand-in for the engine (UnityEngine): Transform (hierarchy, local/world position, rotation, scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        protected Transform() { }

        public bool hasChanged { get; set; }

        // ---- local ----
        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; hasChanged = true; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        // ---- world ----
        public Vector3 position
        {
            get { return ReferenceEquals(m_parent, null) ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { localPosition = ReferenceEquals(m_parent, null) ? value : m_parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return ReferenceEquals(m_parent, null) ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { localRotation = ReferenceEquals(m_parent, null) ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale
        {
            get { return ReferenceEquals(m_parent, null) ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
            return ReferenceEquals(m_parent, null) ? p : m_parent.TransformPoint(p);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = ReferenceEquals(m_parent, null) ? position : m_parent.InverseTransformPoint(position);
            return Div(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
        public Vector3 TransformVector(Vector3 vector) { return TransformPoint(vector) - TransformPoint(Vector3.zero); }
        public Vector3 InverseTransformVector(Vector3 vector) { return InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero); }

        static Vector3 Div(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public void SetParent(Transform parent) { SetParent(parent, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var p = parent;
            if (ReferenceEquals(p, null) || p.m_destroyed) p = null;
            if (ReferenceEquals(p, m_parent)) return;
            for (var a = p; !ReferenceEquals(a, null); a = a.m_parent) if (ReferenceEquals(a, this)) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            var oldRoot = root.m_gameObject;
            if (!ReferenceEquals(m_parent, null)) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else { m_gameObject.m_scene = oldRoot.m_scene; m_gameObject.m_prefab = oldRoot.m_prefab; }
            if (worldPositionStays)
            {
                m_localPosition = p == null ? wp : p.InverseTransformPoint(wp);
                m_localRotation = p == null ? wr : Quaternion.Inverse(p.rotation) * wr;
                m_localScale = p == null ? ws : Div(ws, p.lossyScale);
            }
            hasChanged = true;
            Lifecycle.RefreshTree(this);
        }
        public Transform root { get { var t = this; while (!ReferenceEquals(t.m_parent, null)) t = t.m_parent; return t; } }
        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; !ReferenceEquals(t, null); t = t.m_parent) if (ReferenceEquals(t, parent)) return true;
            return false;
        }
        public void DetachChildren() { foreach (var c in m_children.ToArray()) c.SetParent(null, true); }

        /// <summary>
        /// A root transform gives 0 here, whereas Unity gives its position among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() { return ReferenceEquals(m_parent, null) ? 0 : m_parent.m_children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            // On a root transform this returns with no change, whereas Unity moves the object
            // within the scene's root order.
            if (ReferenceEquals(m_parent, null)) return;
            var l = m_parent.m_children;
            l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                foreach (var c in t.m_children) if (c.m_gameObject.m_name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
        public Transform FindChild(string n) { return Find(n); }

        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
    }
}
