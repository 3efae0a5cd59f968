// Stand-in for the MonsterLove state machine add-on: the behaviour whose enum states drive its methods.
using System;
using UnityEngine;

namespace MonsterLove.StateMachine
{
    // Base of a behaviour with states: Initialize<T>() binds the enum T, whose state methods
    // (<State>_Enter/_Exit/_Update/_LateUpdate/_FixedUpdate) the StateEngine calls.
    [RequireComponent(typeof(StateEngine))]
    public class StateBehaviour : MonoBehaviour
    {
        private StateEngine _stateEngine;

        // The StateEngine that runs this behaviour's states (one per behaviour on the object).
        protected StateEngine stateMachine
        {
            get
            {
                if (_stateEngine == null)
                    _stateEngine = FindEngine();
                return _stateEngine;
            }
        }

        public bool IsInitialize
        {
            get { return _stateEngine != null && _stateEngine.Owner == this && _stateEngine.IsInitialized; }
        }

        protected void Initialize<T>() where T : struct
        {
            _stateEngine = FindEngine();
            _stateEngine.Initialize(this, typeof(T));
        }

        protected virtual void ChangeState(Enum newState)
        {
            if (!IsInitialize)
                throw new InvalidOperationException(GetType().Name + ": ChangeState called before Initialize<T>()");
            _stateEngine.ChangeState(newState);
        }

        public Enum GetState()
        {
            return IsInitialize ? _stateEngine.GetState() : null;
        }

        // The engine bound to this behaviour, else a free one on the object, else a new one.
        private StateEngine FindEngine()
        {
            StateEngine free = null;
            foreach (StateEngine engine in GetComponents<StateEngine>())
            {
                if (engine.Owner == this)
                    return engine;
                if (free == null && engine.Owner == null)
                    free = engine;
            }
            if (free == null)
                free = gameObject.AddComponent<StateEngine>();
            free.Owner = this;
            return free;
        }
    }
}
