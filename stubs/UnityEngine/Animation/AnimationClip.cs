// Stand-in for the engine (UnityEngine): animation clips, animation events and animator controllers (data holders).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A clip: its length and looping are plain values that the host or a test sets; its events (fired by the Animator
    // as the clip plays) and its curves on objects' active and enabled flags (applied by the Animator).
    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> _events = new List<AnimationEvent>();
        internal readonly List<Curve> curves = new List<Curve>();

        internal class Curve
        {
            public string path, property;
            public Type type;
            public AnimationCurve curve;
        }

        public AnimationClip() { frameRate = 60f; length = 1f; }

        // Stand-in: settable (the engine derives them from the clip's curves and settings).
        public float length { get; set; }
        public bool isLooping { get; set; }

        public float frameRate { get; set; }
        public WrapMode wrapMode { get; set; }

        public AnimationEvent[] events
        {
            get { return _events.ToArray(); }
            set { _events.Clear(); if (value != null) _events.AddRange(value); }
        }

        public void AddEvent(AnimationEvent evt) { _events.Add(evt); }

        // A curve on a property of the object at relativePath ("" is the animator's own): "m_IsActive" of a GameObject,
        // "m_Enabled" of a component of the type (a Behaviour, Collider2D or Renderer); above 0.5 is true.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null)
                curves.Add(new Curve { path = relativePath ?? "", type = type, property = propertyName, curve = curve });
        }
    }

    // What a clip's event hands to the method it calls (the Animator fills animatorClipInfo and animatorStateInfo; they
    // are settable here, read-only in the engine).
    public class AnimationEvent
    {
        public AnimationEvent() { functionName = ""; stringParameter = ""; }

        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public string functionName { get; set; }
        public float time { get; set; }
        public AnimatorStateInfo animatorStateInfo { get; set; }
        public AnimatorClipInfo animatorClipInfo { get; set; }
    }

    // The conditions of a transition (the engine's editor API).
    public enum AnimatorConditionMode { If = 1, IfNot = 2, Greater = 3, Less = 4, Equals = 6, NotEqual = 7 }

    // The animator's controller asset. The host or a test declares the layers and states (with their clip, tag and speed)
    // with AddLayer/AddState, the first state declared on a layer being its default; a state's 2D blend with
    // blendParameter/blendParameterY and AddChild; and the transitions with AddTransition (conditions, exit time).
    public class RuntimeAnimatorController : Object
    {
        // Stand-in: one declared state of a layer. With children (a 2D blend), the clip that plays is the child nearest
        // the point of the two float parameters.
        public class State
        {
            public string name;
            public int layer;
            public AnimationClip clip;
            public string tag;
            public float speed = 1f;
            public string blendParameter, blendParameterY;
            internal readonly List<KeyValuePair<AnimationClip, Vector2>> children = new List<KeyValuePair<AnimationClip, Vector2>>();

            public State AddChild(AnimationClip motion, Vector2 position)
            {
                children.Add(new KeyValuePair<AnimationClip, Vector2>(motion, position));
                return this;
            }
        }

        internal readonly List<string> layers = new List<string> { "Base Layer" };
        internal readonly List<State> states = new List<State>();
        internal readonly List<Transition> transitions = new List<Transition>();
        private readonly List<AnimationClip> _clips = new List<AnimationClip>();

        // Clips of the declared states and clips added with AddClip, each once.
        public AnimationClip[] animationClips
        {
            get
            {
                var all = new List<AnimationClip>(_clips);
                foreach (State s in states)
                {
                    if (s.clip != null && !all.Contains(s.clip)) all.Add(s.clip);
                    foreach (KeyValuePair<AnimationClip, Vector2> c in s.children)
                        if (c.Key != null && !all.Contains(c.Key)) all.Add(c.Key);
                }
                return all.ToArray();
            }
        }

        // Stand-in: adds a layer (layer 0 is "Base Layer"); returns its index.
        public int AddLayer(string layerName)
        {
            layers.Add(layerName);
            return layers.Count - 1;
        }

        // Stand-in: declares a state of a layer, with its clip (length, looping), tag (IsTag) and speed.
        public State AddState(string stateName, AnimationClip clip = null, string tag = null, int layer = 0, float speed = 1f)
        {
            while (layers.Count <= layer) layers.Add("Layer " + layers.Count);
            var s = new State { name = stateName, layer = layer, clip = clip, tag = tag, speed = speed };
            states.Add(s);
            return s;
        }

        // Stand-in: a transition of a layer to a state, from a state (null: any state, which goes first), taken when all its
        // conditions hold and, with hasExitTime, once the state's normalized time reaches exitTime.
        public class Transition
        {
            public string from, to;
            public int layer;
            public bool hasExitTime;
            public float exitTime = 1f;
            internal readonly List<Condition> conditions = new List<Condition>();

            // If/IfNot on a bool or trigger (a trigger is consumed when the transition is taken); Greater, Less, Equals,
            // NotEqual on an int or float.
            public Transition AddCondition(AnimatorConditionMode mode, float threshold, string parameter)
            {
                conditions.Add(new Condition { mode = mode, threshold = threshold, id = Animator.StringToHash(parameter) });
                return this;
            }
        }

        internal class Condition
        {
            public AnimatorConditionMode mode;
            public float threshold;
            public int id; // the parameter's hash
        }

        public Transition AddTransition(string from, string to, int layer = 0)
        {
            var t = new Transition { from = from, to = to, layer = layer };
            transitions.Add(t);
            return t;
        }

        // A transition on a bool parameter's value.
        public Transition AddTransition(string from, string to, string parameter, bool value, int layer = 0)
        {
            return AddTransition(from, to, layer).AddCondition(value ? AnimatorConditionMode.If : AnimatorConditionMode.IfNot, 0f, parameter);
        }

        // A transition taken when the state's clip ends (exit time 1), or at the given normalized time.
        public Transition AddExitTransition(string from, string to, float exitTime = 1f, int layer = 0)
        {
            Transition t = AddTransition(from, to, layer);
            t.hasExitTime = true;
            t.exitTime = exitTime;
            return t;
        }

        // Stand-in: a clip the controller holds without a declared state (found by state name when a state is played).
        public void AddClip(AnimationClip clip)
        {
            if (clip != null && !_clips.Contains(clip)) _clips.Add(clip);
        }

        internal State FindState(int layer, int hash)
        {
            foreach (State s in states)
                if (s.layer == layer && (Animator.StringToHash(s.name) == hash
                    || Animator.StringToHash(layers[layer] + "." + s.name) == hash))
                    return s;
            return null;
        }

        internal bool LayerHasStates(int layer)
        {
            foreach (State s in states) if (s.layer == layer) return true;
            return false;
        }

        internal State DefaultState(int layer)
        {
            foreach (State s in states) if (s.layer == layer) return s;
            return null;
        }

        internal AnimationClip ClipNamed(string clipName)
        {
            foreach (AnimationClip c in animationClips) if (c != null && c.name == clipName) return c;
            return null;
        }
    }
}
