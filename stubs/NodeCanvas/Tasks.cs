// Stand-in for NodeCanvas (NodeCanvas.Framework): tasks (actions and conditions) run through the calls a graph makes.
using System;
using System.Collections;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public enum Status { Failure = 0, Success = 1, Running = 2, Resting = 3, Error = 4, Optional = 5 }

    public abstract class Task
    {
        Component _owner;
        Component _agent;
        IBlackboard _blackboard;
        bool _initDone;
        bool _active = true;

        // Null BBParameter fields get an instance, as the editor gives them.
        protected Task() { BBParameter.SetBBFields(this, null, true); }

        // False once OnInit gave an error: the task is then disabled.
        public bool isActive { get { return _active; } set { _active = value; } }

        // The component the graph passed in (the owner's), and the agent resolved from its object by agentType.
        public Component ownerAgent { get { return _owner; } }
        public Component agent { get { return _agent; } }
        public virtual Type agentType { get { return null; } }

        // Setting it binds the task's BBParameter fields to it.
        public IBlackboard blackboard
        {
            get { return _blackboard; }
            set { _blackboard = value; BBParameter.SetBBFields(this, value, false); }
        }

        public string name
        {
            get
            {
                var a = (NameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NameAttribute));
                return a != null ? a.name : GetType().Name;
            }
        }

        protected virtual string info { get { return name; } }
        public string summaryInfo { get { return info; } }

        // Null when initialisation went fine; an error string disables the task.
        protected virtual string OnInit() { return null; }

        public virtual void OnDrawGizmos() { }
        public virtual void OnDrawGizmosSelected() { }

        // Resolves the agent (once per owner) and runs OnInit once; false when the task can't run.
        protected bool Set(Component newOwner, IBlackboard newBlackboard)
        {
            if (!_active) return false;
            if (!ReferenceEquals(newBlackboard, _blackboard)) blackboard = newBlackboard;
            if (!ReferenceEquals(newOwner, _owner) || _agent == null)
            {
                _owner = newOwner;
                _agent = ResolveAgent(newOwner);
            }
            if (_agent == null && agentType != null)
            {
                Debug.LogError("Task " + name + ": no " + agentType.Name + " agent on " + (newOwner != null ? newOwner.name : "null"));
                return false;
            }
            if (!_initDone)
            {
                _initDone = true;
                var error = OnInit();
                if (error != null)
                {
                    _active = false;
                    Debug.LogError("Task " + name + " disabled: " + error);
                    return false;
                }
            }
            return true;
        }

        Component ResolveAgent(Component owner)
        {
            if (owner == null) return null;
            var type = agentType;
            if (type == null || type.IsInstanceOfType(owner)) return owner;
            return owner.GetComponent(type);
        }

        // Runs the routine on the owner's MonoBehaviour (its graph owner when there is one).
        protected Coroutine StartCoroutine(IEnumerator routine)
        {
            MonoBehaviour host = null;
            if (_owner != null)
            {
                host = _owner.GetComponent(typeof(GraphOwner)) as MonoBehaviour;
                if (host == null) host = _owner as MonoBehaviour;
                if (host == null) host = _owner.GetComponent(typeof(MonoBehaviour)) as MonoBehaviour;
            }
            if (host == null)
            {
                Debug.LogError("Task " + name + ": no MonoBehaviour to run a coroutine on");
                return null;
            }
            return host.StartCoroutine(routine);
        }
    }

    public abstract class ActionTask : Task
    {
        Status _status = Status.Resting;
        bool _running;
        bool _paused;
        bool _inCall;
        bool _latched;
        float _timeStarted;

        public bool isRunning { get { return _running; } }
        public bool isPaused { get { return _paused; } }

        // Seconds since OnExecute, while running.
        protected float elapsedTime { get { return _running ? Time.time - _timeStarted : 0f; } }

        // The first call runs OnExecute; each following call runs OnUpdate until EndAction. Gives Running,
        // Success or Failure (the ending of an EndAction called between two calls is given by the next call),
        // Error when the agent is missing or OnInit failed.
        public Status ExecuteAction(Component agent, IBlackboard blackboard)
        {
            if (_latched)
            {
                _latched = false;
                return _status;
            }
            _inCall = true;
            try
            {
                if (_running)
                {
                    _paused = false;
                    OnUpdate();
                    return _status;
                }
                if (!Set(agent, blackboard)) return Status.Error;
                _running = true;
                _paused = false;
                _status = Status.Running;
                _timeStarted = Time.time;
                OnExecute();
                return _status;
            }
            finally { _inCall = false; }
        }

        public void EndAction() { EndAction(true); }

        // Ends the action in success or failure; null is an interrupt (the graph's call). OnStop runs in every case.
        public void EndAction(bool? success)
        {
            if (success == null) _latched = false;
            if (!_running) return;
            _running = false;
            _paused = false;
            _status = success == null ? Status.Resting : (success.Value ? Status.Success : Status.Failure);
            _latched = success != null && !_inCall;
            OnStop();
        }

        // Pauses a running action (OnPause); the next ExecuteAction resumes it with OnUpdate.
        public void PauseAction()
        {
            if (!_running || _paused) return;
            _paused = true;
            OnPause();
        }

        protected virtual void OnExecute() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnStop() { }
        protected virtual void OnPause() { }
    }

    public abstract class ActionTask<T> : ActionTask where T : class
    {
        public override Type agentType { get { return typeof(T); } }
        public new T agent { get { return base.agent as T; } }
    }

    public abstract class ConditionTask : Task
    {
        int _yieldValue = -1;
        int _yieldFrame;
        bool _enabled;

        // OnCheck's answer, or for the frame of a YieldReturn and the next one, the value yielded.
        public bool CheckCondition(Component agent, IBlackboard blackboard)
        {
            if (!Set(agent, blackboard)) return false;
            if (_yieldValue != -1)
            {
                if (Time.frameCount - _yieldFrame <= 1) return _yieldValue == 1;
                _yieldValue = -1;
            }
            return OnCheck();
        }

        // The graph enables a condition while it may be checked (its state or node is active) and disables it after.
        public void Enable(Component agent, IBlackboard blackboard)
        {
            if (!Set(agent, blackboard)) return;
            _enabled = true;
            OnEnable();
        }

        public void Disable()
        {
            if (!_enabled) return;
            _enabled = false;
            OnDisable();
        }

        protected void YieldReturn(bool value)
        {
            _yieldValue = value ? 1 : 0;
            _yieldFrame = Time.frameCount;
        }

        protected virtual bool OnCheck() { return true; }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public abstract class ConditionTask<T> : ConditionTask where T : class
    {
        public override Type agentType { get { return typeof(T); } }
        public new T agent { get { return base.agent as T; } }
    }
}
