// Stand-in for the engine (UnityEngine.Events): UnityEvent, UnityEvent<T0..T3>, UnityAction, UnityEventBase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // Persistent listeners (the inspector's data: a target object and a method name) come first, then the
    // runtime ones added by AddListener; an invocation runs over a snapshot of both. A clone made by
    // Instantiate keeps the persistent listeners (re-bound by name on the clone's targets), not the
    // runtime ones, as the engine does.
    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        private sealed class PersistentCall
        {
            public Object m_Target;
            public string m_MethodName;
            [NonSerialized] public Delegate m_Call;
        }

        [SerializeField] private List<PersistentCall> m_PersistentCalls;
        [NonSerialized] private List<Delegate> m_RuntimeCalls;

        private List<PersistentCall> Persistent { get { return m_PersistentCalls ?? (m_PersistentCalls = new List<PersistentCall>()); } }
        private List<Delegate> Runtime { get { return m_RuntimeCalls ?? (m_RuntimeCalls = new List<Delegate>()); } }

        public int GetPersistentEventCount() { return Persistent.Count; }

        public Object GetPersistentTarget(int index)
        {
            return index >= 0 && index < Persistent.Count ? Persistent[index].m_Target : null;
        }

        public string GetPersistentMethodName(int index)
        {
            return index >= 0 && index < Persistent.Count ? Persistent[index].m_MethodName : string.Empty;
        }

        public void RemoveAllListeners() { Runtime.Clear(); }

        protected void AddCall(Delegate call) { if (call != null) Runtime.Add(call); }
        protected void RemoveCall(Delegate call) { Runtime.RemoveAll(d => d.Equals(call)); }

        protected void AddPersistentCall(Delegate call)
        {
            if (call == null) return;
            Persistent.Add(new PersistentCall { m_Target = call.Target as Object, m_MethodName = call.Method.Name, m_Call = call });
        }

        protected Delegate[] Calls(Type delegateType)
        {
            var all = new List<Delegate>();
            foreach (var pc in Persistent)
            {
                if (pc.m_Call == null && pc.m_Target != null && !string.IsNullOrEmpty(pc.m_MethodName))
                    pc.m_Call = Delegate.CreateDelegate(delegateType, pc.m_Target, pc.m_MethodName, false, false);
                if (pc.m_Call != null && AllowInvoke(pc.m_Call)) all.Add(pc.m_Call);
            }
            foreach (var d in Runtime) if (AllowInvoke(d)) all.Add(d);
            return all.ToArray();
        }

        // A call on a destroyed object is skipped.
        private static bool AllowInvoke(Delegate d)
        {
            var target = d.Target as Object;
            return ReferenceEquals(target, null) || target != null;
        }

        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        // Not engine API: stands in for a listener set in the inspector (counted by GetPersistentEventCount).
        public void AddPersistentListener(UnityAction call) { AddPersistentCall(call); }
        public void Invoke()
        {
            foreach (var d in Calls(typeof(UnityAction))) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        // Not engine API: stands in for a listener set in the inspector.
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistentCall(call); }
        public void Invoke(T0 arg0)
        {
            foreach (var d in Calls(typeof(UnityAction<T0>))) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        // Not engine API: stands in for a listener set in the inspector.
        public void AddPersistentListener(UnityAction<T0, T1> call) { AddPersistentCall(call); }
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var d in Calls(typeof(UnityAction<T0, T1>))) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }
        // Not engine API: stands in for a listener set in the inspector.
        public void AddPersistentListener(UnityAction<T0, T1, T2> call) { AddPersistentCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var d in Calls(typeof(UnityAction<T0, T1, T2>))) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { RemoveCall(call); }
        // Not engine API: stands in for a listener set in the inspector.
        public void AddPersistentListener(UnityAction<T0, T1, T2, T3> call) { AddPersistentCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (var d in Calls(typeof(UnityAction<T0, T1, T2, T3>))) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }
}
