// Stand-in for the engine (UnityEngine): the legacy Animation component and its AnimationStates (clip times, no poses).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    [Serializable]
    public class AnimationState
    {
        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name; this.clip = clip; speed = 1f; weight = 1f;
            wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }

        public string name { get; set; }
        public AnimationClip clip { get; private set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }

    // Clips by name; a playing state's time advances each frame (Engine.LateTick) and a clip that does not loop stops
    // at its end. Sample poses nothing (the stand-in has no curves).
    public class Animation : Behaviour, IEnumerable
    {
        private static readonly List<Animation> _all = new List<Animation>();
        private static bool _hooked;
        private readonly List<AnimationState> _states = new List<AnimationState>();

        public Animation()
        {
            playAutomatically = true;
        }

        // Advanced each frame while enabled on an active object; plays its clip when enabled if playAutomatically.
        private void OnEnable()
        {
            if (!_all.Contains(this)) _all.Add(this);
            if (!_hooked)
            {
                _hooked = true;
                Engine.LateTick += Tick;
                Engine.Resetting += () => _all.Clear();
            }
            if (playAutomatically && clip != null) Play();
        }

        private void OnDisable() { _all.Remove(this); }

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; }
        public WrapMode wrapMode { get; set; }

        public bool isPlaying
        {
            get { foreach (AnimationState s in _states) if (s.enabled) return true; return false; }
        }

        public AnimationState this[string name]
        {
            get { foreach (AnimationState s in _states) if (s.name == name) return s; return null; }
        }

        public int GetClipCount() { return _states.Count; }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            _states.Add(new AnimationState(newName, clip));
        }

        public void RemoveClip(string clipName)
        {
            _states.RemoveAll(s => s.name == clipName);
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        public bool Play()
        {
            if (clip == null) return false;
            if (this[clip.name] == null) AddClip(clip, clip.name);
            return Play(clip.name);
        }

        /// <summary>
        /// The mode is ignored, so every other state is stopped and rewound. In Unity,
        /// StopSameLayer stops only the states on the target's layer.
        /// </summary>
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState target = this[animation];
            if (target == null) return false;
            foreach (AnimationState s in _states) if (s != target) { s.enabled = false; s.time = 0f; }
            if (!target.enabled) target.time = 0f;
            if (wrapMode != WrapMode.Default) target.wrapMode = wrapMode;
            target.enabled = true;
            target.weight = 1f;
            return true;
        }

        // No blending: the named clip plays at once.
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            Play(animation, mode);
        }

        public void Stop()
        {
            foreach (AnimationState s in _states) { s.enabled = false; s.time = 0f; }
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null) { s.enabled = false; s.time = 0f; }
        }

        public void Rewind()
        {
            foreach (AnimationState s in _states) s.time = 0f;
        }

        public void Rewind(string name)
        {
            AnimationState s = this[name];
            if (s != null) s.time = 0f;
        }

        public void Sample() { }

        public IEnumerator GetEnumerator() { return _states.ToArray().GetEnumerator(); }

        private static void Tick(float deltaTime)
        {
            foreach (Animation a in _all.ToArray())
            {
                foreach (AnimationState s in a._states)
                {
                    if (!s.enabled) continue;
                    s.time += deltaTime * s.speed;
                    bool loops = s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong
                        || (s.wrapMode == WrapMode.Default && s.clip != null && s.clip.isLooping);
                    if (!loops && s.wrapMode != WrapMode.ClampForever && s.time >= s.length)
                    {
                        s.enabled = false;
                        s.time = 0f;
                    }
                }
            }
        }
    }
}
