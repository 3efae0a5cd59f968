// Stand-in for the engine (UnityEngine.SceneManagement): scenes made by builders (Engine.SceneBuilders).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        internal float m_progress;
        internal int m_startFrame;
        internal Action m_run;          // the work done when the operation completes (scene loads)

        public AsyncOperation() { m_startFrame = Coroutines.s_frame; allowSceneActivation = true; }

        public bool isDone { get { return m_done; } }
        public float progress { get { return m_progress; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            m_done = true;
            m_progress = 1f;
            var c = completed;
            if (c != null) c(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        static int s_nextHandle;
        public readonly int handle = ++s_nextHandle;
        public string name;
        public int buildIndex = -1;
        public bool isLoaded = true;
    }

    public struct Scene
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }

        public string name { get { return m_data == null ? null : m_data.name; } }
        public int buildIndex { get { return m_data == null ? -1 : m_data.buildIndex; } }
        public bool isLoaded { get { return m_data != null && m_data.isLoaded; } }
        /// <summary>
        /// The path is always built from the name under Assets/Scenes, unlike Unity, which reports
        /// the asset path where the scene really lives.
        /// </summary>
        public string path { get { return m_data == null ? "" : "Assets/Scenes/" + m_data.name + ".unity"; } }
        public int handle { get { return m_data == null ? 0 : m_data.handle; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return m_data != null; }

        public GameObject[] GetRootGameObjects()
        {
            var l = new List<GameObject>();
            if (m_data == null) return l.ToArray();
            foreach (GameObject go in Object.Live(typeof(GameObject), true))
                if (ReferenceEquals(go.m_transform.m_parent, null) && !go.m_prefab && go.m_scene == m_data) l.Add(go);
            return l.ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_data == rhs.m_data; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_data != rhs.m_data; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_data == m_data; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        static readonly List<SceneData> s_loaded = new List<SceneData>();
        static readonly List<AsyncOperation> s_pending = new List<AsyncOperation>();
        static SceneData s_active;
        static SceneData s_dontDestroy;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneData ActiveData
        {
            get
            {
                if (s_active == null) { s_active = new SceneData { name = "" }; s_loaded.Add(s_active); }
                return s_active;
            }
        }
        internal static SceneData DontDestroyScene
        {
            get { return s_dontDestroy ?? (s_dontDestroy = new SceneData { name = "DontDestroyOnLoad" }); }
        }

        internal static void Reset()
        {
            s_loaded.Clear(); s_pending.Clear(); s_active = null; s_dontDestroy = null;
        }

        public static int sceneCount { get { var a = ActiveData; return s_loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return Engine.SceneBuilders.Count; } }
        public static Scene GetActiveScene() { return new Scene(ActiveData); }
        public static Scene GetSceneAt(int index) { var a = ActiveData; return new Scene(s_loaded[index]); }
        public static Scene GetSceneByName(string name)
        {
            foreach (var s in s_loaded) if (s.name == name) return new Scene(s);
            return new Scene(null);
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_data == null || !s_loaded.Contains(scene.m_data)) return false;
            var prev = ActiveData;
            s_active = scene.m_data;
            if (prev != s_active && activeSceneChanged != null) activeSceneChanged(new Scene(prev), scene);
            return true;
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // A null GameObject or one with a parent is ignored without any message, unlike Unity,
            // which rejects a non-root object with an error.
            if (go != null && scene.m_data != null && ReferenceEquals(go.m_transform.m_parent, null)) go.m_scene = scene.m_data;
        }

        static string NameOf(int buildIndex)
        {
            int i = 0;
            foreach (var k in Engine.SceneBuilders.Keys) if (i++ == buildIndex) return k;
            throw new ArgumentException("Scene with build index " + buildIndex + " is not in the build.");
        }
        static int IndexOf(string name)
        {
            int i = 0;
            foreach (var k in Engine.SceneBuilders.Keys) { if (k == name) return i; i++; }
            return -1;
        }

        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadSceneAsync(NameOf(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }
        /// <summary>
        /// Any name is accepted and queued, and a name missing from Engine.SceneBuilders later
        /// yields an empty loaded scene without any message, unlike Unity, which logs an error for
        /// a scene not in the build settings and returns null.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            op.m_run = () => Load(sceneName, mode);
            s_pending.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByName(NameOf(sceneBuildIndex))); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Unloading the last loaded scene is allowed here, and ActiveData then creates an
            // empty active scene on demand, unlike Unity, which refuses to unload the last loaded
            // scene.
            if (scene.m_data == null || !s_loaded.Contains(scene.m_data)) return null;
            var op = new AsyncOperation();
            op.m_run = () => Unload(scene.m_data);
            s_pending.Add(op);
            return op;
        }

        // called by the frame driver at the start of each frame: runs the loads asked for on an earlier frame
        internal static void ProcessPending()
        {
            foreach (var op in s_pending.ToArray())
            {
                if (op.m_startFrame >= Coroutines.s_frame) continue;
                if (!op.allowSceneActivation) { op.m_progress = 0.9f; continue; }
                s_pending.Remove(op);
                op.m_run();
                op.Complete();
            }
        }

        static void DestroyRoots(SceneData s)
        {
            foreach (var go in new Scene(s).GetRootGameObjects()) Lifecycle.DestroyNow(go);
        }

        static void Unload(SceneData s)
        {
            if (!s_loaded.Contains(s)) return;
            DestroyRoots(s);
            s.isLoaded = false;
            s_loaded.Remove(s);
            if (sceneUnloaded != null) sceneUnloaded(new Scene(s));
            if (s_active == s)
            {
                s_active = null;
                if (s_loaded.Count > 0) s_active = s_loaded[0];
                if (activeSceneChanged != null) activeSceneChanged(new Scene(s), new Scene(ActiveData));
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var s = new SceneData { name = name, buildIndex = IndexOf(name) };
            var prev = ActiveData;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in s_loaded.ToArray()) DestroyRoots(old);
                foreach (var old in s_loaded.ToArray())
                {
                    old.isLoaded = false;
                    s_loaded.Remove(old);
                    if (sceneUnloaded != null) sceneUnloaded(new Scene(old));
                }
                s_loaded.Add(s);
                s_active = s;
                Time.s_levelLoadTime = Time.s_time;
                Build(name);
                // as the engine: the new scene's objects are awake when it becomes the active scene
                if (activeSceneChanged != null) activeSceneChanged(new Scene(prev), new Scene(s));
            }
            else
            {
                s_loaded.Add(s);
                s_active = s;
                Build(name);
                s_active = prev;
            }
            if (sceneLoaded != null) sceneLoaded(new Scene(s), mode);
        }

        static void Build(string name)
        {
            Action builder;
            if (!Engine.SceneBuilders.TryGetValue(name, out builder) || builder == null) return;
            try { builder(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
