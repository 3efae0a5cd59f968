// Stand-in for the engine (UnityEngine): the frame driver and tables (the stand-in's own API, not the engine's).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();

        public static event Action EarlyUpdate;
        public static event Action<float> PhysicsStep;
        public static event Action<float> LateTick;
        public static event Action Resetting;

        // set by Application.Quit (after OnApplicationQuit was sent); the host reads it
        public static bool QuitRequested { get; internal set; }

        // Application.isEditor: true runs the game as in the engine's editor; false (default) as a built player
        public static bool IsEditor { get; set; }
        // Application.platform the game runs on (default LinuxPlayer)
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;

        static double s_fixedAccumulator;

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Coroutines.s_frame++;
            SceneManager.ProcessPending();
            Time.Advance(deltaTime);
            Raise(EarlyUpdate);

            Lifecycle.RunStarts();
            s_fixedAccumulator += Time.s_deltaTime;
            while (Time.fixedDeltaTime > 0f && s_fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.s_fixedTime += Time.fixedDeltaTime;
                Coroutines.s_fixed++;
                Time.s_inFixedStep = true;
                try
                {
                    Lifecycle.RunUpdate(2);
                    Coroutines.Run(1);
                    Raise(PhysicsStep, Time.fixedDeltaTime);
                }
                finally { Time.s_inFixedStep = false; }
            }

            Lifecycle.RunStarts();
            Lifecycle.RunUpdate(0);
            Coroutines.Run(0);
            Invokes.Run();
            Raise(LateTick, Time.s_deltaTime);
            Lifecycle.RunUpdate(1);
            Coroutines.Run(2);
            Lifecycle.ProcessDestroys();
            Input.EndFrame();
            Time.frameCount++;
            Lifecycle.Compact();
        }

        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Frame(deltaTime);
        }

        public static void Reset()
        {
            foreach (var o in Object.s_all.ToArray())
            {
                var go = o as GameObject;
                if (go != null && !go.m_destroyed && ReferenceEquals(go.m_transform.m_parent, null)) Lifecycle.DestroyNow(go);
            }
            foreach (var o in Object.s_all.ToArray()) if (!o.m_destroyed) Lifecycle.DestroyNow(o);
            Object.s_all.Clear();
            Lifecycle.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            SceneManager.Reset();
            Assets.Clear();
            SceneBuilders.Clear();
            Time.Reset();
            Coroutines.s_frame = 0;
            Coroutines.s_fixed = 0;
            s_fixedAccumulator = 0;
            Input.Reset();
            PlayerPrefs.ClearCache();
            QuitRequested = false;
            IsEditor = false;
            Platform = RuntimePlatform.LinuxPlayer;
            Raise(Resetting);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Input.s_keys.Add(key); else Input.s_keys.Remove(key);
        }
        public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
        public static void SetMousePosition(Vector3 position) { Input.s_mouse = position; }
        public static void SetAxis(string axisName, float value) { Input.s_axes[axisName] = value; }

        // Makes a GameObject that stands for a prefab asset: it belongs to no scene, gets no life cycle calls, is
        // not found by Find/FindObjectOfType and survives scene loads; Instantiate of it gives a live object.
        // Children parented under it (before adding their components) are part of the prefab.
        public static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.m_prefab = true;
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try { h(); } catch (Exception e) { Debug.LogException(e); }
            }
        }
        static void Raise(Action<float> a, float v)
        {
            if (a == null) return;
            foreach (Action<float> h in a.GetInvocationList())
            {
                try { h(v); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
