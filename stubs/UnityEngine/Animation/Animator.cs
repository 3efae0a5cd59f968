// Stand-in for the engine (UnityEngine): Animator (parameters, current state per layer, time), its state and clip info.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }

    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public enum AvatarTarget { Root = 0, Body = 1, LeftFoot = 2, RightFoot = 3, LeftHand = 4, RightHand = 5 }

    public struct MatchTargetWeightMask
    {
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
        {
            this.positionXYZWeight = positionXYZWeight;
            this.rotationWeight = rotationWeight;
        }

        public Vector3 positionXYZWeight { get; set; }
        public float rotationWeight { get; set; }
    }

    public struct AnimatorStateInfo
    {
        private int _fullPathHash, _shortNameHash, _tagHash;
        private float _normalizedTime, _length, _speed;
        private bool _loop;

        internal AnimatorStateInfo(int fullPathHash, int shortNameHash, int tagHash, float normalizedTime, float length,
            float speed, bool loop)
        {
            _fullPathHash = fullPathHash; _shortNameHash = shortNameHash; _tagHash = tagHash;
            _normalizedTime = normalizedTime; _length = length; _speed = speed; _loop = loop;
        }

        public int fullPathHash { get { return _fullPathHash; } }
        public int shortNameHash { get { return _shortNameHash; } }
        public int nameHash { get { return _fullPathHash; } }
        public int tagHash { get { return _tagHash; } }
        public float normalizedTime { get { return _normalizedTime; } }
        public float length { get { return _length; } }
        public float speed { get { return _speed; } }
        public bool loop { get { return _loop; } }

        // True when name is the state's short name or its full path "Layer.State" (an empty state matches nothing).
        public bool IsName(string name)
        {
            if (_fullPathHash == 0 && _shortNameHash == 0) return false;
            int h = Animator.StringToHash(name);
            return h == _fullPathHash || h == _shortNameHash;
        }

        public bool IsTag(string tag)
        {
            return _tagHash != 0 && Animator.StringToHash(tag) == _tagHash;
        }
    }

    public struct AnimatorClipInfo
    {
        private AnimationClip _clip;
        private float _weight;

        // Stand-in: public so that a test can build the info an animation event carries.
        public AnimatorClipInfo(AnimationClip clip, float weight) { _clip = clip; _weight = weight; }

        public AnimationClip clip { get { return _clip; } }
        public float weight { get { return _weight; } }
    }

    // Parameters by name or hash, and one current state per layer, set by Play/CrossFade or by the controller's
    // transitions (a trigger stays set until a transition takes it or ResetTrigger). Each frame (Engine.LateTick) a layer
    // takes at most one transition, then its state's time advances at speed * state speed (normalizedTime = time / clip
    // length, 1 s without a clip); the events of the playing clip whose time is passed are sent to the animator's object,
    // and the clip's curves set the active and enabled flags they animate. States, tags and clips come from the
    // RuntimeAnimatorController (see its AddState). On a layer with no declared states any state name is accepted.
    public class Animator : Behaviour
    {
        private class LayerState
        {
            public string stateName;
            public RuntimeAnimatorController.State decl;
            public float time;
            public float weight;
        }

        private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        private static readonly List<Animator> _all = new List<Animator>();
        private static bool _hooked;

        private RuntimeAnimatorController _controller;
        // Run-time state: not copied by Instantiate (a clone starts from its controller's default states).
        [NonSerialized] private List<LayerState> _layers = new List<LayerState>();
        [NonSerialized] private Dictionary<int, float> _floats = new Dictionary<int, float>();
        [NonSerialized] private Dictionary<int, int> _ints = new Dictionary<int, int>();
        [NonSerialized] private Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        [NonSerialized] private HashSet<int> _triggers = new HashSet<int>();
        [NonSerialized] private Dictionary<AvatarIKGoal, Vector3> _ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
        [NonSerialized] private Dictionary<AvatarIKGoal, Quaternion> _ikRotations = new Dictionary<AvatarIKGoal, Quaternion>();
        [NonSerialized] private Dictionary<AvatarIKGoal, float> _ikPositionWeights = new Dictionary<AvatarIKGoal, float>();
        [NonSerialized] private Dictionary<AvatarIKGoal, float> _ikRotationWeights = new Dictionary<AvatarIKGoal, float>();
        [NonSerialized] private Vector3 _lookAtPosition;
        [NonSerialized] private AvatarTarget _target;
        [NonSerialized] private float _targetNormalizedTime;
        [NonSerialized] private bool _bound, _resetOnEnable;

        public Animator()
        {
            speed = 1f;
        }

        public float speed { get; set; }
        /// <summary>
        /// A plain flag in this stub: nothing reads it and animation never moves the object, unlike
        /// Unity, which applies the clips' root motion to the transform when it is set.
        /// </summary>
        public bool applyRootMotion { get; set; }
        // UnscaledTime: the state time advances with the unscaled frame time.
        public AnimatorUpdateMode updateMode { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set { _controller = value; Rebind(); }
        }

        public bool isInitialized
        {
            get { return (Object)_controller != null && gameObject != null && gameObject.activeInHierarchy; }
        }

        public int layerCount { get { return Math.Max(ControllerLayers(), _layers.Count); } }

        // A stable hash of the name (CRC-32 of its UTF-8 bytes); the name is remembered so that Play(hash) finds it.
        public static int StringToHash(string name)
        {
            if (name == null) name = "";
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            int hash = (int)~crc;
            lock (_names) { _names[hash] = name; }
            return hash;
        }

        // ---- parameters ----
        public void SetBool(string name, bool value) { _bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { _bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return _bools.TryGetValue(id, out v) && v; }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { _bools[id] = true; _triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { _bools[id] = false; _triggers.Remove(id); }

        public void SetFloat(string name, float value) { _floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { _floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return _floats.TryGetValue(id, out v) ? v : 0f; }

        public void SetInteger(string name, int value) { _ints[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { _ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return _ints.TryGetValue(id, out v) ? v : 0; }

        // ---- layers ----
        public string GetLayerName(int layerIndex)
        {
            if ((Object)_controller != null && layerIndex >= 0 && layerIndex < _controller.layers.Count)
                return _controller.layers[layerIndex];
            return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
        }

        public int GetLayerIndex(string layerName)
        {
            for (int i = 0; i < layerCount; i++) if (GetLayerName(i) == layerName) return i;
            return -1;
        }

        public float GetLayerWeight(int layerIndex)
        {
            if (layerIndex < 0) return 0f;
            return layerIndex < _layers.Count ? _layers[layerIndex].weight : (layerIndex == 0 ? 1f : 0f);
        }

        /// <summary>
        /// The weight is only stored. Update advances every layer, fires its events and applies its
        /// curves at any weight, unlike Unity, which scales a layer's effect on the pose by its
        /// weight.
        /// </summary>
        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex < 0) return;
            Layer(layerIndex).weight = weight;
        }

        // ---- states ----
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string name;
            int l = ResolveName(stateName, layer, out name);
            Enter(name, l, normalizedTime, "Play");
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string name;
            int l = ResolveHash(stateNameHash, layer, out name);
            if (name == null) { Debug.LogWarning("Animator.Play: State could not be found (hash " + stateNameHash + ")"); return; }
            Enter(name, l, normalizedTime, "Play");
        }

        // No blending in the stand-in: the state is entered at once (IsInTransition stays false).
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1,
            float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
        {
            Play(stateName, layer, normalizedTimeOffset);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1,
            float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f)
        {
            Play(stateHashName, layer, normalizedTimeOffset);
        }

        /// <summary>
        /// The state is entered at once, and fixedTransitionDuration and normalizedTransitionTime
        /// are ignored, unlike Unity, which blends over that many seconds. fixedTimeOffset is kept
        /// as seconds into the new state.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1,
            float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            string name;
            int l = ResolveName(stateName, layer, out name);
            if (Enter(name, l, 0f, "CrossFadeInFixedTime")) _layers[l].time = fixedTimeOffset;
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1,
            float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f)
        {
            string name;
            int l = ResolveHash(stateHashName, layer, out name);
            if (name != null && Enter(name, l, 0f, "CrossFadeInFixedTime")) _layers[l].time = fixedTimeOffset;
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return (Object)_controller != null && layerIndex >= 0 && _controller.FindState(layerIndex, stateID) != null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= _layers.Count || _layers[layerIndex].stateName == null)
                return new AnimatorStateInfo();
            LayerState ls = _layers[layerIndex];
            float length = StateLength(ls);
            AnimationClip clip = StateClip(ls);
            string tag = ls.decl != null ? ls.decl.tag : null;
            return new AnimatorStateInfo(StringToHash(GetLayerName(layerIndex) + "." + ls.stateName), StringToHash(ls.stateName),
                string.IsNullOrEmpty(tag) ? 0 : StringToHash(tag), ls.time / length, length, StateSpeed(ls),
                clip != null && clip.isLooping);
        }

        /// <summary>
        /// Always an empty info in this stub, since no transition is ever running. Unity returns
        /// the destination state's info while a layer transitions.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        /// <summary>
        /// Always false here, because Play, CrossFade and controller transitions all switch state
        /// in one step. Unity returns true for as long as a transition lasts.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= _layers.Count || _layers[layerIndex].stateName == null)
                return new AnimatorClipInfo[0];
            AnimationClip clip = StateClip(_layers[layerIndex]);
            // Gives at most one clip, with weight 1, and for a blend tree only its nearest child
            // (see StateClip). Unity lists every contributing clip with its blend weight.
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(clip, 1f) };
        }

        // Advances every layer's state time by deltaTime * speed (the frame driver calls it with Time.deltaTime).
        // A layer first follows the first of its transitions that holds, those from any state first (one that leads to
        // the current state is passed over, but on a trigger, which starts the state again).
        public void Update(float deltaTime)
        {
            for (int i = 0; i < _layers.Count; i++)
            {
                LayerState ls = _layers[i];
                if (ls.stateName == null) continue;
                if ((Object)_controller != null) Transit(ls, i);
                string state = ls.stateName;
                float from = ls.time;
                ls.time += deltaTime * speed * StateSpeed(ls);
                AnimationClip clip = StateClip(ls);
                if (clip == null) continue;
                FireEvents(ls, i, clip, from);
                if ((Object)this == null || ls.stateName != state) continue;
                ApplyCurves(clip, clip.isLooping && clip.length > 0f ? ls.time % clip.length : Math.Min(ls.time, clip.length));
            }
        }

        private void Transit(LayerState ls, int layer)
        {
            for (int pass = 0; pass < 2; pass++)
                foreach (RuntimeAnimatorController.Transition t in _controller.transitions)
                {
                    if (t.layer != layer || (pass == 0 ? t.from != null : t.from != ls.stateName) || !Holds(t, ls)) continue;
                    bool trigger = t.conditions.Exists(c => c.mode == AnimatorConditionMode.If && _triggers.Contains(c.id));
                    if (t.to == ls.stateName && !trigger) continue;
                    foreach (RuntimeAnimatorController.Condition c in t.conditions)
                        if (c.mode == AnimatorConditionMode.If && _triggers.Remove(c.id))
                            _bools[c.id] = false;
                    if (t.to != ls.stateName) Enter(t.to, layer, float.NegativeInfinity, "Update");
                    else ls.time = 0f;
                    return;
                }
        }

        private bool Holds(RuntimeAnimatorController.Transition t, LayerState ls)
        {
            if (t.hasExitTime && ls.time / StateLength(ls) < t.exitTime) return false;
            foreach (RuntimeAnimatorController.Condition c in t.conditions)
            {
                int id = c.id;
                int n;
                float v = _ints.TryGetValue(id, out n) ? n : GetFloat(id);
                switch (c.mode)
                {
                    case AnimatorConditionMode.If: if (!GetBool(id)) return false; break;
                    case AnimatorConditionMode.IfNot: if (GetBool(id)) return false; break;
                    case AnimatorConditionMode.Greater: if (!(v > c.threshold)) return false; break;
                    case AnimatorConditionMode.Less: if (!(v < c.threshold)) return false; break;
                    case AnimatorConditionMode.Equals: if (v != c.threshold) return false; break;
                    case AnimatorConditionMode.NotEqual: if (v == c.threshold) return false; break;
                }
            }
            return true;
        }

        // Sends the events of the clip whose time lies in (from, the state's time], or at 0 as the state starts, on each
        // loop of a looping clip, to the animator's object; stops when a receiver changes the state.
        private void FireEvents(LayerState ls, int layer, AnimationClip clip, float from)
        {
            AnimationEvent[] events = clip.events;
            if (events.Length == 0) return;
            string state = ls.stateName;
            float length = clip.length > 0f ? clip.length : 1f;
            int first = clip.isLooping ? (int)Math.Floor(from / length) : 0, last = clip.isLooping ? (int)Math.Floor(ls.time / length) : 0;
            for (int loop = first; loop <= last; loop++)
                foreach (AnimationEvent e in events)
                {
                    float at = loop * length + e.time;
                    if ((at <= from && !(at == 0f && from == 0f)) || at > ls.time) continue;
                    e.animatorClipInfo = new AnimatorClipInfo(clip, 1f);
                    e.animatorStateInfo = GetCurrentAnimatorStateInfo(layer);
                    SendEvent(e);
                    if ((Object)this == null || ls.stateName != state) return;
                }
        }

        // The engine's event call: every MonoBehaviour of the object with a method of the name (any access level) gets
        // the event, its parameter of the method's type, or nothing.
        private void SendEvent(AnimationEvent e)
        {
            if (!gameObject.activeInHierarchy) return;
            foreach (Component c in GetComponents<MonoBehaviour>())
            {
                List<MethodInfo> found = Messages.Candidates(c.GetType(), e.functionName);
                if (found.Count == 0) continue;
                MethodInfo m = found[0];
                ParameterInfo[] ps = m.GetParameters();
                object[] args = null;
                if (ps.Length == 1)
                {
                    Type pt = ps[0].ParameterType;
                    object arg = pt == typeof(AnimationEvent) ? e : pt == typeof(int) ? e.intParameter : pt == typeof(float)
                        ? e.floatParameter : pt == typeof(string) ? e.stringParameter : pt.IsEnum
                        ? Enum.ToObject(pt, e.intParameter) : (object)e.objectReferenceParameter;
                    args = new[] { arg };
                }
                try { m.Invoke(c, args); }
                catch (TargetInvocationException x) { Debug.LogException(x.InnerException ?? x); }
            }
        }

        // The clip's curves at its time: a child's (or the object's own) active flag, a component's enabled flag.
        private void ApplyCurves(AnimationClip clip, float time)
        {
            // Only m_IsActive and m_Enabled curves take effect in this stub, and any other
            // animated property is skipped. Unity applies every property a clip's curves are bound
            // to.
            foreach (AnimationClip.Curve c in clip.curves)
            {
                Transform t = c.path.Length == 0 ? transform : transform.Find(c.path);
                if ((Object)t == null) continue;
                bool on = c.curve.Evaluate(time) > 0.5f;
                if (c.property == "m_IsActive") { if (t.gameObject.activeSelf != on) t.gameObject.SetActive(on); }
                else if (c.property == "m_Enabled")
                {
                    Component target = t.GetComponent(c.type);
                    if (target is Behaviour) ((Behaviour)target).enabled = on;
                    else if (target is Renderer) ((Renderer)target).enabled = on;
                }
            }
        }

        // Back to the controller's default states, parameters cleared.
        public void Rebind()
        {
            _layers.Clear();
            _floats.Clear(); _ints.Clear(); _bools.Clear(); _triggers.Clear();
            Bind();
        }

        // Layers without a current state enter their default state.
        private void Bind()
        {
            _bound = true;
            int n = ControllerLayers();
            for (int i = 0; i < n; i++)
            {
                LayerState ls = Layer(i);
                RuntimeAnimatorController.State d = _controller.DefaultState(i);
                if (d != null && ls.stateName == null) { ls.decl = d; ls.stateName = d.name; ls.time = 0f; }
            }
        }

        // ---- IK and targets: stored (no skeleton in the stand-in) ----
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { _ikPositions[goal] = goalPosition; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { Vector3 v; return _ikPositions.TryGetValue(goal, out v) ? v : Vector3.zero; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { _ikPositionWeights[goal] = value; }
        public float GetIKPositionWeight(AvatarIKGoal goal) { float v; return _ikPositionWeights.TryGetValue(goal, out v) ? v : 0f; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { _ikRotations[goal] = goalRotation; }
        public Quaternion GetIKRotation(AvatarIKGoal goal) { Quaternion q; return _ikRotations.TryGetValue(goal, out q) ? q : Quaternion.identity; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { _ikRotationWeights[goal] = value; }
        public float GetIKRotationWeight(AvatarIKGoal goal) { float v; return _ikRotationWeights.TryGetValue(goal, out v) ? v : 0f; }
        public void SetLookAtPosition(Vector3 lookAtPosition) { _lookAtPosition = lookAtPosition; }
        public void SetTarget(AvatarTarget targetIndex, float targetNormalizedTime) { _target = targetIndex; _targetNormalizedTime = targetNormalizedTime; }

        // The stand-in has no bones: the matched body part is the object itself, placed on the target at once.
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart,
            MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime = 1f)
        {
            // targetBodyPart, startNormalizedTime and targetNormalizedTime are ignored here. Unity
            // moves the chosen body part toward the target over that normalized time window of the
            // current state.
            Vector3 p = transform.position, w = weightMask.positionXYZWeight;
            transform.position = new Vector3(Mathf.Lerp(p.x, matchPosition.x, w.x), Mathf.Lerp(p.y, matchPosition.y, w.y),
                Mathf.Lerp(p.z, matchPosition.z, w.z));
            transform.rotation = Quaternion.Slerp(transform.rotation, matchRotation, weightMask.rotationWeight);
        }

        // ---- life cycle ----
        // Advanced each frame while enabled on an active object (the engine's life cycle calls these).
        private void OnEnable()
        {
            if (_resetOnEnable) { _resetOnEnable = false; Rebind(); }
            else if (!_bound) Bind();
            if (!_all.Contains(this)) _all.Add(this);
            Hook();
        }

        private void OnDisable()
        {
            _resetOnEnable = !keepAnimatorControllerStateOnDisable;
            _all.Remove(this);
        }

        // ---- internals ----
        private int ControllerLayers() { return (Object)_controller != null ? _controller.layers.Count : 0; }

        private LayerState Layer(int i)
        {
            while (_layers.Count <= i) _layers.Add(new LayerState { weight = _layers.Count == 0 ? 1f : 0f });
            return _layers[i];
        }

        // "Layer.State" names a state of that layer; otherwise the name is the state's own (layer -1: the first layer
        // declaring it, else layer 0).
        private int ResolveName(string stateName, int layer, out string name)
        {
            name = stateName ?? "";
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                int l = GetLayerIndex(name.Substring(0, dot));
                if (l >= 0) { name = name.Substring(dot + 1); return l; }
            }
            if (layer >= 0) return layer;
            return FirstLayerWith(StringToHash(name));
        }

        private int ResolveHash(int hash, int layer, out string name)
        {
            name = null;
            if (layer < 0) layer = FirstLayerWith(hash);
            if ((Object)_controller != null)
            {
                RuntimeAnimatorController.State d = _controller.FindState(layer, hash);
                if (d != null) { name = d.name; return layer; }
            }
            string known;
            lock (_names) { if (!_names.TryGetValue(hash, out known)) return layer; }
            string prefix = GetLayerName(layer) + ".";
            name = known.StartsWith(prefix) ? known.Substring(prefix.Length) : known;
            return layer;
        }

        private int FirstLayerWith(int hash)
        {
            if ((Object)_controller != null)
                for (int i = 0; i < _controller.layers.Count; i++)
                    if (_controller.FindState(i, hash) != null) return i;
            return 0;
        }

        private bool Enter(string name, int layer, float normalizedTime, string caller)
        {
            RuntimeAnimatorController.State d = null;
            if ((Object)_controller != null)
            {
                d = _controller.FindState(layer, StringToHash(name));
                if (d == null && _controller.LayerHasStates(layer))
                {
                    Debug.LogWarning("Animator." + caller + ": State could not be found: " + name);
                    return false;
                }
            }
            LayerState ls = Layer(layer);
            bool same = ls.stateName == name;
            ls.stateName = name;
            ls.decl = d;
            if (!float.IsNegativeInfinity(normalizedTime)) ls.time = normalizedTime * StateLength(ls);
            else if (!same) ls.time = 0f;
            return true;
        }

        /// <summary>
        /// A blend tree is reduced to the one child nearest the blend parameters by squared
        /// distance, with no mixing, unlike Unity, which blends children by weight. For example,
        /// with parameters (0.4, 0) and children at (0, 0) and (1, 0), the squared distances are
        /// 0.16 and 0.36, so only the (0, 0) clip plays.
        /// </summary>
        private AnimationClip StateClip(LayerState ls)
        {
            if (ls.decl != null && ls.decl.children.Count > 0)
            {
                var at = new Vector2(GetFloat(ls.decl.blendParameter), GetFloat(ls.decl.blendParameterY));
                AnimationClip nearest = null;
                float best = float.MaxValue;
                foreach (KeyValuePair<AnimationClip, Vector2> c in ls.decl.children)
                    if ((c.Value - at).sqrMagnitude < best) { best = (c.Value - at).sqrMagnitude; nearest = c.Key; }
                return nearest;
            }
            if (ls.decl != null && ls.decl.clip != null) return ls.decl.clip;
            return (Object)_controller != null ? _controller.ClipNamed(ls.stateName) : null;
        }

        private float StateLength(LayerState ls)
        {
            AnimationClip clip = StateClip(ls);
            return clip != null && clip.length > 0f ? clip.length : 1f;
        }

        private static float StateSpeed(LayerState ls) { return ls.decl != null ? ls.decl.speed : 1f; }

        private static void Hook()
        {
            if (_hooked) return;
            _hooked = true;
            Engine.LateTick += Tick;
            Engine.Resetting += () => _all.Clear();
        }

        private static void Tick(float deltaTime)
        {
            foreach (Animator a in _all.ToArray())
                if ((Object)a != null && a.isActiveAndEnabled)
                    a.Update(a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : deltaTime);
        }
    }
}
