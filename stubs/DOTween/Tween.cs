// Stand-in for the DOTween add-on (DG.Tweening): tweens, tweeners and their timing (delay, loops, callbacks).
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    // A tween plays after its delay for duration * loops; DOTween advances it each frame (Engine.LateTick).
    // Members are internal and named apart from the extension methods, which tolerate a null or dead tween.
    public abstract class Tween
    {
        /// <summary>
        /// Unlike DOTween, where a tween's id, target and callbacks such as onComplete and onKill
        /// are public fields, this stub makes them internal, so code outside the assembly can't
        /// read or set them directly.
        /// </summary>
        internal object target;
        internal object id;
        internal float duration;
        internal float delay;
        internal Ease ease;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool isRelative;
        internal bool isIndependentUpdate;
        internal TweenCallback onStart, onUpdate, onStepComplete, onComplete, onKill;

        internal bool active = true;   // false once killed
        internal bool playing = true;
        internal bool started;          // start values taken, OnStart fired
        internal bool complete;
        internal float elapsedDelay;
        internal int loop;              // index of the current loop
        internal float position;        // time inside the current loop
        internal Sequence owner;        // set when nested in a sequence
        private float _lastGoto = -1f;

        internal float FullLength
        {
            get { return delay + duration * Math.Max(loops, 1); }
        }

        // Takes the start values (after the delay, on the first update).
        internal abstract void Startup();

        // Shows the tween at `pos` inside loop number `loopIndex`.
        internal abstract void Apply(int loopIndex, float pos);

        internal virtual void RewindValues()
        {
            Apply(0, 0f);
        }

        internal bool TargetDestroyed
        {
            get
            {
                UnityEngine.Object o = target as UnityEngine.Object;
                return !ReferenceEquals(o, null) && o == null;
            }
        }

        internal void Update(float deltaTime)
        {
            if (!active || !playing)
                return;
            if (TargetDestroyed)
            {
                DoKill(false);
                return;
            }
            if (elapsedDelay < delay)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay)
                    return;
                deltaTime = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            if (!started)
            {
                Begin();
                if (!active || !playing)
                    return;
            }
            Advance(deltaTime);
        }

        private void Begin()
        {
            started = true;
            Startup();
            Fire(onStart);
        }

        private void Advance(float deltaTime)
        {
            while (true)
            {
                if (duration > 0f && position + deltaTime < duration)
                {
                    position += deltaTime;
                    Apply(loop, position);
                    Fire(onUpdate);
                    return;
                }
                deltaTime = Math.Max(0f, deltaTime - (duration - position));
                position = duration;
                Apply(loop, position);
                Fire(onUpdate);
                Fire(onStepComplete);
                if (!active || !playing)
                    return;
                if (loops >= 0 && loop + 1 >= loops)
                {
                    Finish();
                    return;
                }
                loop++;
                position = 0f;
                if (duration <= 0f)
                    return; // an empty infinite loop runs once per frame
            }
        }

        private void Finish()
        {
            complete = true;
            playing = false;
            Fire(onComplete);
            DoKill(false); // tweens kill themselves on completion
        }

        internal void DoComplete()
        {
            if (!active || complete || loops < 0 || owner != null)
                return;
            if (!started)
                Begin();
            if (!active)
                return;
            elapsedDelay = delay;
            loop = Math.Max(loops, 1) - 1;
            position = duration;
            ApplyEnd();
            Finish();
        }

        internal virtual void ApplyEnd()
        {
            Apply(loop, position);
        }

        internal void DoKill(bool completeFirst)
        {
            if (!active || owner != null)
                return;
            if (completeFirst)
            {
                DoComplete();
                if (!active)
                    return;
            }
            Release();
        }

        internal virtual void Release()
        {
            active = false;
            playing = false;
            Fire(onKill);
        }

        internal void DoPlay()
        {
            if (active && !complete && owner == null)
                playing = true;
        }

        internal void DoPause()
        {
            if (active && owner == null)
                playing = false;
        }

        internal void DoRewind(bool includeDelay)
        {
            if (!active || owner != null)
                return;
            if (started)
                RewindValues();
            loop = 0;
            position = 0f;
            complete = false;
            if (includeDelay)
                elapsedDelay = 0f;
            playing = false;
        }

        // Moves a tween nested in a sequence to `time` after its place in the sequence (delay included).
        internal void Goto(float time)
        {
            float clamped = Math.Max(0f, Math.Min(time, FullLength));
            if (clamped == _lastGoto)
                return;
            _lastGoto = clamped;
            if (clamped < delay || (clamped == 0f && FullLength > 0f))
            {
                if (started)
                    RewindValues();
                complete = false;
                return;
            }
            if (!started)
                Begin();
            float t = clamped - delay;
            int count = Math.Max(loops, 1);
            int index = duration > 0f ? (int)(t / duration) : count;
            float pos;
            if (index >= count)
            {
                index = count - 1;
                pos = duration;
            }
            else
                pos = t - index * duration;
            loop = index;
            position = pos;
            Apply(index, pos);
            Fire(onUpdate);
            bool atEnd = index == count - 1 && pos >= duration;
            if (atEnd && !complete)
            {
                complete = true;
                Fire(onComplete);
            }
            else if (!atEnd)
                complete = false;
        }

        internal void ResetGoto()
        {
            _lastGoto = -1f;
        }

        // Runs a callback as the library does in safe mode: an exception is logged, the tween goes on.
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null)
                return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // A tween of one value from its start (read when it starts) to an end value.
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            ease = Ease.OutQuad;
        }

        // Progress in [0, 1] (past the ends for Back/Elastic) at `pos` of loop `loopIndex`,
        // counting a whole unit per finished loop for incremental loops.
        internal float Progress(int loopIndex, float pos)
        {
            float t = duration > 0f ? pos / duration : 1f;
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
                t = 1f - t;
            float e = EaseCurves.Evaluate(ease, t);
            if (loopType == LoopType.Incremental)
                e += loopIndex;
            return e;
        }
    }

    // value = start + change * progress, for float, int, Vector2, Vector3.
    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, T> _subtract;
        private readonly Func<T, T, float, T> _lerp;
        private readonly T _endValue;
        private T _startValue, _changeValue;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, T> subtract, Func<T, T, float, T> lerp)
        {
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            this.duration = duration;
            _subtract = subtract;
            _lerp = lerp;
        }

        internal override void Startup()
        {
            _startValue = _getter();
            _changeValue = isRelative ? _endValue : _subtract(_endValue, _startValue);
        }

        internal override void Apply(int loopIndex, float pos)
        {
            _setter(_lerp(_startValue, _changeValue, Progress(loopIndex, pos)));
        }
    }

    // Shakes a position around where it was at the start, through `vibrato` random points a second,
    // and ends back there.
    internal sealed class ShakeTweener : Tweener
    {
        private readonly DOGetter<Vector3> _getter;
        private readonly DOSetter<Vector3> _setter;
        private readonly float _strength, _randomness;
        private readonly int _vibrato;
        private readonly bool _fadeOut;
        private Vector3 _origin;
        private Vector3[] _offsets;

        internal ShakeTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength,
            int vibrato, float randomness, bool fadeOut)
        {
            _getter = getter;
            _setter = setter;
            this.duration = duration;
            _strength = strength;
            _vibrato = vibrato;
            _randomness = randomness;
            _fadeOut = fadeOut;
            ease = Ease.Linear;
        }

        internal override void Startup()
        {
            _origin = _getter();
            int count = Math.Max(2, (int)Math.Round(_vibrato * duration));
            _offsets = new Vector3[count];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < count - 1; i++)
            {
                float strength = _fadeOut ? _strength * (1f - (float)i / (count - 1)) : _strength;
                if (i > 0)
                    angle += 180f + UnityEngine.Random.Range(-_randomness, _randomness);
                float radians = angle * Mathf.Deg2Rad;
                _offsets[i] = new Vector3((float)Math.Cos(radians) * strength, (float)Math.Sin(radians) * strength, 0f);
            }
            _offsets[count - 1] = Vector3.zero;
        }

        internal override void Apply(int loopIndex, float pos)
        {
            float e = Math.Max(0f, Math.Min(1f, Progress(loopIndex, pos))) * _offsets.Length;
            int i = Math.Min((int)e, _offsets.Length - 1);
            Vector3 from = i == 0 ? Vector3.zero : _offsets[i - 1];
            _setter(_origin + Vector3.LerpUnclamped(from, _offsets[i], Math.Min(1f, e - i)));
        }
    }
}
