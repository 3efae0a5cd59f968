// Stand-in for the engine (UnityEngine): life cycle calls, component adding and destroying, messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal sealed class Calls
        {
            public MethodInfo Awake, OnEnable, OnDisable, OnDestroy, Start, Update, LateUpdate, FixedUpdate, OnApplicationQuit;
        }

        static readonly Dictionary<Type, Calls> s_calls = new Dictionary<Type, Calls>();
        internal static readonly List<Component> s_components = new List<Component>();
        static readonly List<KeyValuePair<Object, double>> s_pendingDestroy = new List<KeyValuePair<Object, double>>();

        internal static Calls For(Object o)
        {
            var c = o as Component;
            if (c != null && c.m_calls != null) return c.m_calls;
            Calls calls;
            var t = o.GetType();
            if (!s_calls.TryGetValue(t, out calls))
            {
                calls = new Calls
                {
                    Awake = NoArg(t, "Awake"), OnEnable = NoArg(t, "OnEnable"), OnDisable = NoArg(t, "OnDisable"),
                    OnDestroy = NoArg(t, "OnDestroy"), Start = NoArg(t, "Start"), Update = NoArg(t, "Update"),
                    LateUpdate = NoArg(t, "LateUpdate"), FixedUpdate = NoArg(t, "FixedUpdate"),
                    OnApplicationQuit = NoArg(t, "OnApplicationQuit"),
                };
                s_calls[t] = calls;
            }
            if (c != null) c.m_calls = calls;
            return calls;
        }

        internal static MethodInfo NoArg(Type t, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) return m;
            return null;
        }

        internal static void Call(Object target, MethodInfo m)
        {
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, null);
                var routine = r as IEnumerator;
                var mb = target as MonoBehaviour;
                if (routine != null && mb != null) Coroutines.Start(mb, routine, m.Name);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // ---- adding ----
        internal static Component AddComponentRaw(GameObject go, Type type)
        {
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { c = (Component)FormatterServices.GetUninitializedObject(type); Object.Register(c); }
            c.m_gameObject = go;
            var t = c as Transform;
            if (t != null)
            {
                var old = go.m_transform;
                go.m_transform = t;
                if (!ReferenceEquals(old, null))
                {
                    t.m_parent = old.m_parent;
                    t.m_localPosition = old.m_localPosition; t.m_localRotation = old.m_localRotation; t.m_localScale = old.m_localScale;
                    foreach (var ch in old.m_children) { ch.m_parent = t; t.m_children.Add(ch); }
                    if (!ReferenceEquals(old.m_parent, null)) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
                    go.m_components[go.m_components.IndexOf(old)] = t;
                    old.m_destroyed = true;
                    return t;
                }
            }
            go.m_components.Add(c);
            s_components.Add(c);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent: cannot add a component of type " + (type == null ? "null" : type.FullName));
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type) && type.IsInstanceOfType(go.m_transform)) return go.m_transform;
            // Only RequireComponent is honoured: DisallowMultipleComponent is not checked, so a
            // second copy is added, where Unity refuses it, logs an error and returns null.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && go.GetComponent(req) == null && !req.IsAbstract && !req.IsInterface)
                        AddComponent(go, req);
            var c = AddComponentRaw(go, type);
            if (c is Transform) RefreshTree(go.m_transform); else Refresh(c);
            return c;
        }

        // ScriptableObject (and instantiated non-component objects): Awake and OnEnable
        internal static void Init(Object o)
        {
            var calls = For(o);
            Call(o, calls.Awake);
            if (!o.m_destroyed) Call(o, calls.OnEnable);
        }

        // ---- activation ----
        internal static void Refresh(Component c)
        {
            if (c.m_destroyed || ReferenceEquals(c.m_gameObject, null)) return;
            var go = c.m_gameObject;
            if (go.IsPrefab) return;
            var calls = For(c);
            bool active = go.activeInHierarchy;
            if (active && !c.m_awoken)
            {
                c.m_awoken = true;
                Call(c, calls.Awake);
                if (c.m_destroyed) return;
                active = go.activeInHierarchy;
            }
            bool want = active && c.EnabledFlag;
            if (want && !c.m_enabledCalled) { c.m_enabledCalled = true; Call(c, calls.OnEnable); }
            else if (!want && c.m_enabledCalled) { c.m_enabledCalled = false; Call(c, calls.OnDisable); }
            if (!go.activeInHierarchy) Coroutines.StopAll(c as MonoBehaviour);
        }

        internal static void RefreshTree(Transform t)
        {
            if (t.m_destroyed) return;
            foreach (var c in t.m_gameObject.m_components.ToArray()) Refresh(c);
            foreach (var ch in t.m_children.ToArray()) RefreshTree(ch);
        }

        // ---- destroying ----
        internal static void QueueDestroy(Object o, double time)
        {
            o.m_destroyPending = true;
            s_pendingDestroy.Add(new KeyValuePair<Object, double>(o, time));
        }

        internal static void ProcessDestroys()
        {
            bool any = true;
            while (any)
            {
                any = false;
                for (int i = 0; i < s_pendingDestroy.Count; i++)
                {
                    var p = s_pendingDestroy[i];
                    if (p.Key.m_destroyed) { s_pendingDestroy.RemoveAt(i--); continue; }
                    if (p.Value > Time.s_time + 1e-6) continue;
                    s_pendingDestroy.RemoveAt(i--);
                    DestroyNow(p.Key);
                    any = true;
                }
            }
        }

        static void Collect(Transform t, List<GameObject> list)
        {
            list.Add(t.m_gameObject);
            foreach (var ch in t.m_children) Collect(ch, list);
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.m_destroyed) return;
            var go = o as GameObject;
            if (go != null)
            {
                var list = new List<GameObject>();
                Collect(go.m_transform, list);
                foreach (var g in list)
                    foreach (var c in g.m_components.ToArray())
                        if (c.m_enabledCalled) { c.m_enabledCalled = false; Call(c, For(c).OnDisable); }
                foreach (var g in list)
                    foreach (var c in g.m_components.ToArray())
                        if (c.m_awoken && !c.m_destroyed) { c.m_awoken = false; Call(c, For(c).OnDestroy); }
                foreach (var g in list)
                {
                    foreach (var c in g.m_components) MarkDestroyed(c);
                    g.m_destroyed = true;
                }
                var parent = go.m_transform.m_parent;
                if (!ReferenceEquals(parent, null)) parent.m_children.Remove(go.m_transform);
                return;
            }
            var comp = o as Component;
            if (comp != null)
            {
                if (comp is Transform && !ReferenceEquals(comp.m_gameObject, null) && !comp.m_gameObject.m_destroyed)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                if (comp.m_enabledCalled) { comp.m_enabledCalled = false; Call(comp, For(comp).OnDisable); }
                if (comp.m_awoken && !comp.m_destroyed) { comp.m_awoken = false; Call(comp, For(comp).OnDestroy); }
                MarkDestroyed(comp);
                if (!ReferenceEquals(comp.m_gameObject, null)) comp.m_gameObject.m_components.Remove(comp);
                return;
            }
            if (o is ScriptableObject)
            {
                var calls = For(o);
                Call(o, calls.OnDisable);
                Call(o, calls.OnDestroy);
            }
            o.m_destroyed = true;
        }

        static void MarkDestroyed(Component c)
        {
            c.m_destroyed = true;
            var mb = c as MonoBehaviour;
            if ((object)mb != null) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); }
        }

        internal static void ClearPending() { s_pendingDestroy.Clear(); }

        // ---- per-frame calls ----
        static bool Running(Component c) { return !c.m_destroyed && c.m_enabledCalled; }

        internal static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var c in s_components.ToArray())
                {
                    if (c.m_started || !Running(c)) continue;
                    c.m_started = true;
                    any = true;
                    Call(c, For(c).Start);
                }
                if (!any) break;
            }
        }

        internal static void RunUpdate(int which)
        {
            foreach (var c in s_components.ToArray())
            {
                if (!c.m_started || !Running(c)) continue;
                var calls = For(c);
                Call(c, which == 0 ? calls.Update : which == 1 ? calls.LateUpdate : calls.FixedUpdate);
            }
        }

        internal static void ApplicationQuit()
        {
            foreach (var c in s_components.ToArray())
                if (!c.m_destroyed && c.m_awoken) Call(c, For(c).OnApplicationQuit);
        }

        internal static void Compact()
        {
            s_components.RemoveAll(c => c.m_destroyed);
            Object.s_all.RemoveAll(o => o.m_destroyed);
        }

        internal static void Clear()
        {
            s_components.Clear();
            s_pendingDestroy.Clear();
        }
    }

    // SendMessage / SendMessageUpwards / BroadcastMessage: methods of any access level, overload by argument.
    internal static class Messages
    {
        static readonly Dictionary<KeyValuePair<Type, string>, List<MethodInfo>> s_cache = new Dictionary<KeyValuePair<Type, string>, List<MethodInfo>>();

        internal static List<MethodInfo> Candidates(Type t, string name)
        {
            List<MethodInfo> list;
            var key = new KeyValuePair<Type, string>(t, name);
            if (s_cache.TryGetValue(key, out list)) return list;
            list = new List<MethodInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var b = t; b != null && b != typeof(Object); b = b.BaseType)
                foreach (var m in b.GetMethods(flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
            s_cache[key] = list;
            return list;
        }

        internal static MethodInfo FindMethod(Type t, string name, object value, bool hasArg)
        {
            var list = Candidates(t, name);
            if (value != null)
                foreach (var m in list)
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) return m;
                }
            foreach (var m in list) if (m.GetParameters().Length == 0) return m;
            if (value == null)
                foreach (var m in list) return m;
            return null;
        }

        static bool SendTo(GameObject go, string name, object value, bool hasArg)
        {
            bool received = false;
            if (!go.activeInHierarchy) return false;   // the engine sends no message to inactive objects
            foreach (var c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) continue;
                var m = FindMethod(c.GetType(), name, value, hasArg);
                if (m == null) continue;
                received = true;
                object[] args = null;
                if (m.GetParameters().Length == 1)
                {
                    var pt = m.GetParameters()[0].ParameterType;
                    args = new[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
                }
                try { m.Invoke(c, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            return received;
        }

        static void NoReceiver(GameObject go, string name, SendMessageOptions options, bool received)
        {
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver! (" + go.name + ")");
        }

        internal static void Send(GameObject go, string name, object value, bool hasArg, SendMessageOptions options)
        {
            NoReceiver(go, name, options, SendTo(go, name, value, hasArg));
        }

        internal static void Upwards(GameObject go, string name, object value, bool hasArg, SendMessageOptions options)
        {
            bool received = false;
            for (var t = go.m_transform; !ReferenceEquals(t, null); t = t.m_parent)
                received |= SendTo(t.m_gameObject, name, value, hasArg);
            NoReceiver(go, name, options, received);
        }

        internal static void Broadcast(GameObject go, string name, object value, bool hasArg, SendMessageOptions options)
        {
            NoReceiver(go, name, options, BroadcastTree(go.m_transform, name, value, hasArg, true));
        }

        static bool BroadcastTree(Transform t, string name, object value, bool hasArg, bool root)
        {
            if (!root && !t.m_gameObject.activeInHierarchy) return false;
            bool received = SendTo(t.m_gameObject, name, value, hasArg);
            foreach (var ch in t.m_children.ToArray()) received |= BroadcastTree(ch, name, value, hasArg, false);
            return received;
        }
    }

    // Instantiate: clones a GameObject hierarchy or another object, field by field, re-pointing inner references.
    internal static class Cloner
    {
        sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        static readonly object Keep = new object();

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(new RefEq());
            var srcGo = original as GameObject;
            if (srcGo == null && original is Component) srcGo = ((Component)original).m_gameObject;
            if (srcGo != null)
            {
                if (parent != null && parent.m_destroyed) parent = null;
                var src = srcGo.m_transform;
                var root = CloneTree(src, map);
                foreach (var kv in new List<KeyValuePair<object, object>>(map))
                    if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
                var go = root.m_gameObject;
                go.m_name = srcGo.m_name + "(Clone)";
                go.m_scene = SceneManagement.SceneManager.ActiveData;
                if (parent != null)
                {
                    root.m_parent = parent;
                    parent.m_children.Add(root);
                }
                if (position.HasValue) { root.position = position.Value; root.rotation = rotation.Value; }
                else if (parent == null || worldStays)
                {
                    root.position = src.position; root.rotation = src.rotation;
                }
                Lifecycle.RefreshTree(root);
                return (Object)map[original];
            }
            var clone = NewInstance(original.GetType());
            map[original] = clone;
            CopyFields(original, clone, map);
            clone.m_name = original.m_name + "(Clone)";
            if (clone is ScriptableObject) Lifecycle.Init(clone);
            return clone;
        }

        static Object NewInstance(Type type)
        {
            try { return (Object)Activator.CreateInstance(type, true); }
            catch (MissingMethodException)
            {
                var o = (Object)FormatterServices.GetUninitializedObject(type);
                Object.Register(o);
                return o;
            }
        }

        static Transform CloneTree(Transform src, Dictionary<object, object> map)
        {
            var sg = src.m_gameObject;
            var go = new GameObject(sg.m_name, true);
            go.tag = sg.tag; go.layer = sg.layer; go.isStatic = sg.isStatic; go.hideFlags = sg.hideFlags;
            go.m_activeSelf = sg.m_activeSelf;
            go.m_scene = sg.m_scene;
            map[sg] = go;
            foreach (var c in sg.m_components)
                map[c] = Lifecycle.AddComponentRaw(go, c.GetType());
            var t = go.m_transform;
            t.m_localPosition = src.m_localPosition; t.m_localRotation = src.m_localRotation; t.m_localScale = src.m_localScale;
            foreach (var ch in src.m_children)
            {
                var cc = CloneTree(ch, map);
                cc.m_parent = t;
                t.m_children.Add(cc);
            }
            return t;
        }

        static bool Skipped(Type declaring)
        {
            return declaring == typeof(Object) || declaring == typeof(Component) || declaring == typeof(GameObject)
                || declaring == typeof(Transform) || declaring == typeof(MonoBehaviour);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (Skipped(t)) continue;
                foreach (var f in t.GetFields(flags))
                {
                    // Every instance field, private ones included, is copied unless marked
                    // NonSerialized; Unity's Instantiate copies only serialized fields (public or
                    // SerializeField), so other private fields of a Unity clone keep their initial
                    // values.
                    if (f.IsNotSerialized || f.IsLiteral) continue;
                    var v = CopyValue(f.GetValue(src), map);
                    if (!ReferenceEquals(v, Keep)) f.SetValue(dst, v);
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            var o = v as Object;
            object mapped;
            if (o != null) return map.TryGetValue(o, out mapped) ? mapped : o;
            var t = v.GetType();
            if (t.IsValueType)
            {
                // A serialized struct (a fresh box here): the references in its fields are re-pointed in place.
                if (!t.IsPrimitive && !t.IsEnum && t.IsSerializable && t.Assembly != typeof(object).Assembly) CopyFields(v, v, map);
                return v;
            }
            if (v is string || v is Type) return v;
            if (v is Delegate) return Keep;
            if (map.TryGetValue(v, out mapped)) return mapped;
            if (t.IsArray)
            {
                var a = (Array)v;
                // A multi-dimensional array is copied shallowly here, while Unity does not
                // serialize such arrays, so its clone keeps the field's initial value.
                if (a.Rank != 1) return a.Clone();
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++)
                {
                    var e = CopyValue(a.GetValue(i), map);
                    n.SetValue(ReferenceEquals(e, Keep) ? null : e, i);
                }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (var item in (IList)v)
                {
                    var e = CopyValue(item, map);
                    n.Add(ReferenceEquals(e, Keep) ? null : e);
                }
                return n;
            }
            if (t.IsSerializable && t.Assembly != typeof(object).Assembly && !(v is Attribute))
            {
                var n = FormatterServices.GetUninitializedObject(t);
                // Through the map, two fields that share one serializable object also share one
                // copy in the clone; Unity serializes such objects by value, so each field of its
                // clone gets a separate copy.
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return Keep;
        }
    }
}
