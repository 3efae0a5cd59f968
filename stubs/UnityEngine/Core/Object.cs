// Stand-in for the engine (UnityEngine): Object (identity, fake null, destroy, instantiate, find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        static int s_nextId;
        internal static readonly List<Object> s_all = new List<Object>();

        internal int m_id;
        internal bool m_destroyed;
        internal bool m_destroyPending;
        internal string m_name = "";

        public HideFlags hideFlags { get; set; }

        public Object() { Register(this); }

        // also used for objects made without running a constructor (Instantiate of such a type)
        internal static void Register(Object o)
        {
            o.m_id = ++s_nextId;
            if (o.m_name == null) o.m_name = "";
            s_all.Add(o);
        }

        public string name
        {
            get { var c = this as Component; return c != null && !ReferenceEquals(c.m_gameObject, null) ? c.m_gameObject.m_name : m_name; }
            set { var c = this as Component; if (c != null && !ReferenceEquals(c.m_gameObject, null)) c.m_gameObject.m_name = value; else m_name = value; }
        }

        public int GetInstanceID() { return m_id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other)
        {
            if (other == null) return m_destroyed;
            return ReferenceEquals(this, other);
        }
        public override int GetHashCode() { return m_id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // ---- destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Lifecycle.QueueDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) { Lifecycle.DestroyNow(obj); }
        /// <summary>
        /// The allowDestroyingAssets flag is ignored and the object is destroyed either way, unlike
        /// Unity, which refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Lifecycle.DestroyNow(obj); }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            var go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go == null) return;
            // Here the root of the target's hierarchy is moved even when the target sits under a
            // parent, unlike Unity, which acts only on root GameObjects or components on them and
            // warns otherwise.
            go.transform.root.gameObject.m_scene = SceneManagement.SceneManager.DontDestroyScene;
        }

        // ---- instantiate ----
        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true, position, rotation); }

        // ---- find ----
        internal static List<Object> Live(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            for (int i = 0; i < s_all.Count; i++)
            {
                var o = s_all[i];
                if (o.m_destroyed || !type.IsInstanceOfType(o)) continue;
                if (!includeInactive)
                {
                    var go = o as GameObject;
                    if (go == null && o is Component) go = ((Component)o).m_gameObject;
                    if (go != null && (go.IsPrefab || !go.activeInHierarchy)) continue;
                }
                result.Add(o);
            }
            return result;
        }

        internal static Object[] TypedArray(Type type, List<Object> list)
        {
            Object[] arr = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, list.Count) : new Object[list.Count];
            for (int i = 0; i < list.Count; i++) arr[i] = list[i];
            return arr;
        }

        public static Object FindObjectOfType(Type type)
        {
            var l = Live(type, false);
            return l.Count > 0 ? l[0] : null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type) { return TypedArray(type, Live(type, false)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
    }
}
