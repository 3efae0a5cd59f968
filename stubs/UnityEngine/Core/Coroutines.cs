// Stand-in for the engine (UnityEngine): coroutines, yield instructions and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f) m_until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_until) return true;
                m_until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_method;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal int m_waitFrame, m_waitFixed;
        internal double m_waitUntil;
        internal bool m_done;
        internal Coroutine() { }
    }

    // Runs the coroutines; the frame driver calls the Run* methods.
    internal static class Coroutines
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();
        internal static int s_frame;        // counts Engine.Frame calls
        internal static int s_fixed;        // counts fixed steps

        internal static void Clear() { s_running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!owner.gameObject.activeInHierarchy || owner.gameObject.IsPrefab)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_root = routine, m_method = method };
            co.m_stack.Push(routine);
            s_running.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_done)
            {
                var top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.m_done = true; return; }
                if (co.m_done) return;
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { co.m_done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator) { co.m_stack.Push((IEnumerator)y); continue; }
                var c = y as Coroutine;
                if (c != null && c.m_done) continue;
                co.m_wait = y;
                co.m_waitFrame = s_frame;
                co.m_waitFixed = s_fixed;
                var w = y as WaitForSeconds;
                if (w != null) co.m_waitUntil = Time.s_time + w.m_Seconds;
                return;
            }
        }

        static bool Alive(Coroutine co)
        {
            if (co.m_done) return false;
            if (co.m_owner == null || !co.m_owner.gameObject.activeInHierarchy) { co.m_done = true; return false; }
            return true;
        }

        // kind: 0 = frame step, 1 = fixed step, 2 = end of frame
        internal static void Run(int kind)
        {
            var snapshot = s_running.ToArray();
            foreach (var co in snapshot)
            {
                if (!Alive(co)) continue;
                var w = co.m_wait;
                bool ready;
                if (w is WaitForFixedUpdate) ready = kind == 1 && s_fixed > co.m_waitFixed;
                else if (w is WaitForEndOfFrame) ready = kind == 2;
                else if (kind != 0 || s_frame <= co.m_waitFrame) ready = false;
                else if (w is WaitForSeconds) ready = Time.s_time >= co.m_waitUntil;
                else if (w is Coroutine) ready = ((Coroutine)w).m_done;
                else if (w is AsyncOperation) ready = ((AsyncOperation)w).isDone;
                else ready = true;
                if (ready) Step(co);
            }
            s_running.RemoveAll(c => c.m_done);
        }

        internal static void Stop(Coroutine co) { if (co != null) co.m_done = true; }
        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_running) if (co.m_owner == (object)owner && co.m_root == routine) co.m_done = true;
        }
        internal static void Stop(MonoBehaviour owner, string method)
        {
            foreach (var co in s_running) if (co.m_owner == (object)owner && co.m_method == method) co.m_done = true;
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            if ((object)owner == null) return;
            foreach (var co in s_running) if (co.m_owner == (object)owner) co.m_done = true;
        }
    }

    // Invoke / InvokeRepeating timers (scaled time), run in the frame's coroutine step.
    internal static class Invokes
    {
        sealed class Timer { public MonoBehaviour owner; public string method; public double time; public float repeat; public int frame; public bool dead; }
        static readonly List<Timer> s_timers = new List<Timer>();

        internal static void Clear() { s_timers.Clear(); }

        internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_timers.Add(new Timer { owner = owner, method = method, time = Time.s_time + time, repeat = repeat, frame = Coroutines.s_frame });
        }
        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (var t in s_timers) if (t.owner == (object)owner && (method == null || t.method == method)) t.dead = true;
        }
        internal static bool Has(MonoBehaviour owner, string method)
        {
            foreach (var t in s_timers) if (!t.dead && t.owner == (object)owner && (method == null || t.method == method)) return true;
            return false;
        }
        internal static void Run()
        {
            foreach (var t in s_timers.ToArray())
            {
                if (t.dead) continue;
                if (t.owner == null) { t.dead = true; continue; }
                if (Coroutines.s_frame <= t.frame || Time.s_time < t.time) continue;
                if (t.repeat < 0f) t.dead = true;
                else { t.time += t.repeat; t.frame = Coroutines.s_frame; }
                var m = Messages.FindMethod(t.owner.GetType(), t.method, null, false);
                if (m == null || m.GetParameters().Length != 0)
                {
                    Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.method + " couldn't be called.");
                    t.dead = true;
                    continue;
                }
                Lifecycle.Call(t.owner, m);
            }
            s_timers.RemoveAll(t => t.dead);
        }
    }
}
