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

    // Listeners are kept as delegates. Persistent listeners (the inspector's data) come first, then the
    // runtime ones added by AddListener; an invocation runs over a snapshot of both lists.
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_PersistentCalls = new List<Delegate>();
        private readonly List<Delegate> m_RuntimeCalls = new List<Delegate>();

        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }

        public Object GetPersistentTarget(int index)
        {
            return index >= 0 && index < m_PersistentCalls.Count ? m_PersistentCalls[index].Target as Object : null;
        }

        public string GetPersistentMethodName(int index)
        {
            return index >= 0 && index < m_PersistentCalls.Count ? m_PersistentCalls[index].Method.Name : string.Empty;
        }

        public void RemoveAllListeners() { m_RuntimeCalls.Clear(); }

        protected void AddCall(Delegate call) { if (call != null) m_RuntimeCalls.Add(call); }
        protected void RemoveCall(Delegate call) { m_RuntimeCalls.RemoveAll(d => d.Equals(call)); }
        protected void AddPersistentCall(Delegate call) { if (call != null) m_PersistentCalls.Add(call); }

        protected Delegate[] Calls()
        {
            var all = new Delegate[m_PersistentCalls.Count + m_RuntimeCalls.Count];
            m_PersistentCalls.CopyTo(all, 0);
            m_RuntimeCalls.CopyTo(all, m_PersistentCalls.Count);
            return all;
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
            foreach (var d in Calls()) ((UnityAction)d)();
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
            foreach (var d in Calls()) ((UnityAction<T0>)d)(arg0);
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
            foreach (var d in Calls()) ((UnityAction<T0, T1>)d)(arg0, arg1);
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
            foreach (var d in Calls()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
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
            foreach (var d in Calls()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }
}
