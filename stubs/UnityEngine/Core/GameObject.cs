// Stand-in for the engine (UnityEngine): GameObject (components, active state, tag, layer, find).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_prefab;
        internal SceneData m_scene;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            m_name = name;
            m_scene = SceneManager.ActiveData;
            Lifecycle.AddComponentRaw(this, typeof(Transform));
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool raw)
        {
            m_name = name;
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_transform; } }
        /// <summary>
        /// Any int is kept as the layer here, while Unity accepts only layers 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any non-empty string becomes the tag in this stub, and null or empty becomes Untagged;
        /// Unity gives an error for a tag that is not defined in its tag settings.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; } }
        /// <summary>
        /// An undefined tag just gives false here, where Unity logs an error for it.
        /// </summary>
        public bool CompareTag(string tag) { return m_tag == tag; }
        public Scene scene { get { var r = m_transform.root.gameObject; return new Scene(r.m_prefab ? null : r.m_scene); } }

        internal bool IsPrefab { get { return m_transform.root.gameObject.m_prefab; } }

        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf) return false;
                var p = m_transform.m_parent;
                return ReferenceEquals(p, null) || p.m_gameObject.activeInHierarchy;
            }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            Lifecycle.RefreshTree(m_transform);
        }

        // ---- components ----
        public Component AddComponent(Type componentType) { return Lifecycle.AddComponent(this, componentType); }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < m_components.Count; i++)
                if (type.IsInstanceOfType(m_components[i])) return m_components[i];
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type)
        {
            for (int i = 0; i < m_components.Count; i++)
                if (m_components[i].GetType().Name == type || m_components[i].GetType().FullName == type) return m_components[i];
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            for (int i = 0; i < m_components.Count; i++) if (type.IsInstanceOfType(m_components[i])) l.Add(m_components[i]);
            return l.ToArray();
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            GetComponents(l);
            return l.ToArray();
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            for (int i = 0; i < m_components.Count; i++) if (m_components[i] is T) results.Add((T)(object)m_components[i]);
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var child in m_transform.m_children)
            {
                c = child.m_gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            CollectInChildren(type, includeInactive, l);
            return l.ToArray();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            GetComponentsInChildren(includeInactive, l);
            return l.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            var l = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, l);
            results.Clear();
            foreach (var c in l) results.Add((T)(object)c);
        }
        void CollectInChildren(Type type, bool includeInactive, List<Component> l)
        {
            if (!includeInactive && !activeInHierarchy) return;
            for (int i = 0; i < m_components.Count; i++) if (type.IsInstanceOfType(m_components[i])) l.Add(m_components[i]);
            foreach (var child in m_transform.m_children) child.m_gameObject.CollectInChildren(type, includeInactive, l);
        }

        public Component GetComponentInParent(Type type)
        {
            for (var t = m_transform; !ReferenceEquals(t, null); t = t.m_parent)
            {
                if (!t.m_gameObject.activeInHierarchy) continue;
                var c = t.m_gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component[] GetComponentsInParent(Type type) { return GetComponentsInParent(type, false); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            for (var t = m_transform; !ReferenceEquals(t, null); t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) l.AddRange(t.m_gameObject.GetComponents(type));
            return l.ToArray();
        }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var l = new List<T>();
            foreach (var c in GetComponentsInParent(typeof(T), includeInactive)) l.Add((T)(object)c);
            return l.ToArray();
        }

        // ---- messages ----
        public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options); }
        public void SendMessageUpwards(string methodName) { Messages.Upwards(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value) { Messages.Upwards(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { Messages.Upwards(this, methodName, null, false, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Messages.Upwards(this, methodName, value, true, options); }
        public void BroadcastMessage(string methodName) { Messages.Broadcast(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { Messages.Broadcast(this, methodName, parameter, true, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { Messages.Broadcast(this, methodName, null, false, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Messages.Broadcast(this, methodName, parameter, true, options); }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in Live(typeof(GameObject), false))
            {
                if (go.m_name != first) continue;
                if (name.StartsWith("/") && !ReferenceEquals(go.m_transform.m_parent, null)) continue;
                if (slash < 0) return go;
                var t = go.m_transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// An undefined tag just finds nothing here (null here, an empty array below), unlike
        /// Unity, which throws for a tag missing from its tag settings.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Live(typeof(GameObject), false)) if (go.m_tag == tag) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (GameObject go in Live(typeof(GameObject), false)) if (go.m_tag == tag) l.Add(go);
            return l.ToArray();
        }
    }
}
