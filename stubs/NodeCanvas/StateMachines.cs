// Stand-in for NodeCanvas (NodeCanvas.StateMachines): the state machine graph, its states and FSMOwner.
using System;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.StateMachines
{
    // A state machine: its current state is one of its states (nodes), the prime node when it starts.
    [Serializable]
    public class FSM : Graph
    {
        [NonSerialized] FSMState _currentState;
        [NonSerialized] FSMState _previousState;

        public FSMState currentState { get { return _currentState; } }
        public FSMState previousState { get { return _previousState; } }
        public string currentStateName { get { return _currentState != null ? _currentState.name : null; } }
        public string previousStateName { get { return _previousState != null ? _previousState.name : null; } }

        // Makes the state of that name current (while running); null when there is none.
        public FSMState TriggerState(string stateName)
        {
            var state = GetNodeWithName<FSMState>(stateName);
            if (state == null)
            {
                Debug.LogError("FSM: no state named '" + stateName + "'");
                return null;
            }
            return EnterState(state) ? state : null;
        }

        public bool EnterState(FSMState newState)
        {
            if (!isRunning || newState == null) return false;
            _previousState = _currentState;
            _currentState = newState;
            return true;
        }

        protected override void OnGraphStarted() { EnterState(primeNode as FSMState); }

        protected override void OnGraphStoped()
        {
            _previousState = null;
            _currentState = null;
        }
    }

    [Serializable]
    public class FSMState : Node { }

    // A state that runs a nested behaviour tree.
    [Serializable]
    public class NestedBTState : FSMState { }

    public class FSMOwner : GraphOwner<FSM>
    {
        public string currentStateName { get { return ((FSM)graph).currentStateName; } }
        public string previousStateName { get { return ((FSM)graph).previousStateName; } }
        public FSMState TriggerState(string stateName) { return ((FSM)graph).TriggerState(stateName); }
    }
}
