// Stand-in for the MonsterLove state machine add-on: the component that runs a behaviour's states.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MonsterLove.StateMachine
{
    // Holds the current state of one StateBehaviour, runs its Exit/Enter on a change and calls
    // the state's Update/LateUpdate/FixedUpdate on the engine's frames while the behaviour is enabled.
    public class StateEngine : MonoBehaviour
    {
        private const string Enter = "Enter", Exit = "Exit";

        // Per (behaviour type, enum type): state value -> suffix -> method.
        private static readonly Dictionary<KeyValuePair<Type, Type>, Dictionary<long, Dictionary<string, MethodInfo>>> MethodTables =
            new Dictionary<KeyValuePair<Type, Type>, Dictionary<long, Dictionary<string, MethodInfo>>>();
        private static readonly string[] Suffixes = { Enter, Exit, "Update", "LateUpdate", "FixedUpdate" };

        internal StateBehaviour Owner;
        private Type _enumType;
        private Dictionary<long, Dictionary<string, MethodInfo>> _methods;
        private Enum _current;
        private bool _inTransition;
        private Queue<Enum> _pending;
        private Coroutine _transitionRoutine;

        public event Action<Enum> Changed;

        internal bool IsInitialized { get { return _enumType != null; } }

        // True while a state's Exit or Enter runs (for an IEnumerator one, until it ends).
        public bool IsInTransition { get { return _inTransition; } }

        public Enum GetState()
        {
            return _current;
        }

        // Abandons the transition under way (its coroutine is stopped) and applies the changes
        // requested meanwhile.
        public void ResetTransition()
        {
            bool wasRoutine = _transitionRoutine != null;
            if (wasRoutine)
            {
                StopCoroutine(_transitionRoutine);
                _transitionRoutine = null;
            }
            _inTransition = false;
            if (wasRoutine)
                ApplyPending();
        }

        internal void Initialize(StateBehaviour owner, Type enumType)
        {
            if (!enumType.IsEnum)
                throw new ArgumentException("Initialize<T>: T must be an enum, not " + enumType.Name);
            // Initialized again by its behaviour for the same states (a live hero's CSCharacterController.Init on a
            // load): the machine keeps running in its state, which the game reads next (CSCharacterController.OnEnable).
            if (Owner == owner && _enumType == enumType)
                return;
            Owner = owner;
            _enumType = enumType;
            _methods = LookUp(owner.GetType(), enumType);
            _current = null;
            _inTransition = false;
            _pending = null;
            _transitionRoutine = null;
        }

        internal void ChangeState(Enum newState)
        {
            if (newState == null)
                throw new ArgumentNullException("newState");
            if (newState.GetType() != _enumType)
                newState = (Enum)Enum.ToObject(_enumType, Convert.ToInt64(newState));
            if (_inTransition)
            {
                if (_pending == null)
                    _pending = new Queue<Enum>();
                _pending.Enqueue(newState);
                return;
            }
            Transition(newState);
        }

        private void Transition(Enum to)
        {
            if (Equals(_current, to))
                return;
            _inTransition = true;
            IEnumerator steps = TransitionSteps(to);
            bool waits;
            try
            {
                // Runs at once up to an IEnumerator Exit/Enter, which the coroutine then waits for.
                waits = steps.MoveNext();
            }
            catch
            {
                _inTransition = false;
                throw;
            }
            if (waits)
            {
                _transitionRoutine = StartCoroutine(Resume(steps));
                return;
            }
            _inTransition = false;
            ApplyPending();
        }

        private IEnumerator TransitionSteps(Enum to)
        {
            Enum from = _current;
            if (from != null)
            {
                IEnumerator exit = Call(from, Exit) as IEnumerator;
                if (exit != null)
                    yield return exit;
            }
            _current = to;
            if (Changed != null)
                Changed(to);
            IEnumerator enter = Call(to, Enter) as IEnumerator;
            if (enter != null)
                yield return enter;
        }

        private IEnumerator Resume(IEnumerator steps)
        {
            do
            {
                yield return steps.Current;
            }
            while (steps.MoveNext());
            _transitionRoutine = null;
            _inTransition = false;
            ApplyPending();
        }

        private void ApplyPending()
        {
            while (!_inTransition && _pending != null && _pending.Count > 0)
            {
                Enum next = _pending.Dequeue();
                if (_pending.Count == 0)
                    _pending = null;
                Transition(next);
            }
        }

        private object Call(Enum state, string suffix)
        {
            Dictionary<string, MethodInfo> byName;
            MethodInfo method;
            if (Owner == null || _methods == null || !_methods.TryGetValue(Convert.ToInt64(state), out byName)
                || !byName.TryGetValue(suffix, out method))
                return null;
            return method.Invoke(Owner, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        private void CallFrame(string suffix)
        {
            if (_current != null && Owner != null && Owner.enabled)
                Call(_current, suffix);
        }

        private void Update() { CallFrame("Update"); }
        private void LateUpdate() { CallFrame("LateUpdate"); }
        private void FixedUpdate() { CallFrame("FixedUpdate"); }

        // State methods by name, on the concrete type and its bases, at any access level.
        private static Dictionary<long, Dictionary<string, MethodInfo>> LookUp(Type behaviourType, Type enumType)
        {
            var key = new KeyValuePair<Type, Type>(behaviourType, enumType);
            Dictionary<long, Dictionary<string, MethodInfo>> table;
            if (MethodTables.TryGetValue(key, out table))
                return table;
            table = new Dictionary<long, Dictionary<string, MethodInfo>>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (string name in Enum.GetNames(enumType))
            {
                long value = Convert.ToInt64(Enum.Parse(enumType, name));
                Dictionary<string, MethodInfo> byName;
                if (!table.TryGetValue(value, out byName))
                    table[value] = byName = new Dictionary<string, MethodInfo>();
                foreach (string suffix in Suffixes)
                {
                    if (byName.ContainsKey(suffix))
                        continue;
                    for (Type t = behaviourType; t != null && t != typeof(StateBehaviour); t = t.BaseType)
                    {
                        MethodInfo method = t.GetMethod(name + "_" + suffix, flags, null, Type.EmptyTypes, null);
                        if (method != null)
                        {
                            byName[suffix] = method;
                            break;
                        }
                    }
                }
            }
            MethodTables[key] = table;
            return table;
        }
    }
}
