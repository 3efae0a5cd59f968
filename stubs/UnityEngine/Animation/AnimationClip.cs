// Stand-in for the engine (UnityEngine): animation clips, animation events and animator controllers (data holders).
using System.Collections.Generic;

namespace UnityEngine
{
    // A clip: the stand-in has no curves, so its length and looping are plain values that the host or a test sets.
    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> _events = new List<AnimationEvent>();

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
    }

    // What a clip's event hands to the method it calls. The stand-in never fires events itself: the host or a test
    // calls the method, and may fill animatorClipInfo / animatorStateInfo (settable here, read-only in the engine).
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

    // The animator's controller asset. The host or a test declares the layers and states (with their clip, tag and speed)
    // with AddLayer/AddState, the first state declared on a layer being its default, and the transitions on a bool
    // parameter with AddTransition (no other conditions, exit times or blending).
    public class RuntimeAnimatorController : Object
    {
        // Stand-in: one declared state of a layer.
        public class State
        {
            public string name;
            public int layer;
            public AnimationClip clip;
            public string tag;
            public float speed = 1f;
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
                    if (s.clip != null && !all.Contains(s.clip)) all.Add(s.clip);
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

        // Stand-in: a transition of a layer to a state, from a state (null: any state), when a bool parameter has a value.
        internal class Transition
        {
            public string from, to, parameter;
            public bool value;
            public int layer;
        }

        public void AddTransition(string from, string to, string parameter, bool value, int layer = 0)
        {
            transitions.Add(new Transition { from = from, to = to, parameter = parameter, value = value, layer = layer });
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
