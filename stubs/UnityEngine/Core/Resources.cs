// Stand-in for the engine (UnityEngine): Resources, loading from the table Engine.Assets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }

    public static class Resources
    {
        static Object Find(string path)
        {
            if (path == null) return null;
            Object o;
            if (Engine.Assets.TryGetValue(path, out o)) return o;
            foreach (var kv in Engine.Assets)
                if (string.Equals(kv.Key, path, StringComparison.OrdinalIgnoreCase)) return kv.Value;
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var o = Find(path);
            if (o == null) return null;
            if (systemTypeInstance.IsInstanceOfType(o)) return o;
            var go = o as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            return null;
        }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var l = new List<T>();
            var prefix = path.TrimEnd('/') + "/";
            foreach (var kv in Engine.Assets)
                if ((kv.Key == path || kv.Key.StartsWith(prefix) || path.Length == 0) && kv.Value is T) l.Add((T)kv.Value);
            return l.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The load happens at once, so the request is already done when it is returned, unlike
            // Unity, whose asynchronous load finishes on a later frame.
            var r = new ResourceRequest { m_asset = Load(path, type) };
            r.Complete();
            return r;
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
        /// <summary>
        /// The body is empty, so the asset stays in memory, unlike Unity, which unloads it.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.TypedArray(type, Object.Live(type, true)); }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return (T[])FindObjectsOfTypeAll(typeof(T)); }
    }
}
