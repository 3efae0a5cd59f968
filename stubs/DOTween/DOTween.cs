// Stand-in for the DOTween add-on (DG.Tweening): the tween manager (creation, kill by target or id, frame updates).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    // Keeps the playing tweens and advances them on each Engine.LateTick (scaled time, or unscaled time
    // for tweens that ignore the time scale). Engine.Resetting drops them all.
    public static class DOTween
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();
        private static bool s_hooked;

        /// <summary>
        /// Here Init only hooks the frame updates and returns nothing, whereas the library's Init
        /// takes recycling, safe-mode and log settings and returns a settings object for chaining.
        /// </summary>
        public static void Init()
        {
            Hook();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new TweenerCore<float>(getter, setter, endValue, duration, (a, b) => a - b, (s, c, t) => s + c * t));
        }

        internal static Tweener ToVector2(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Add(new TweenerCore<Vector2>(getter, setter, endValue, duration, (a, b) => a - b, (s, c, t) => s + c * t));
        }

        internal static Tweener ToVector3(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, (a, b) => a - b, (s, c, t) => s + c * t));
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        // Kills the tweens whose target or id is `targetOrId`; returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null)
                return 0;
            int count = 0;
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (tween.active && tween.owner == null
                    && (ReferenceEquals(tween.target, targetOrId) || Equals(tween.id, targetOrId)))
                {
                    tween.DoKill(complete);
                    count++;
                }
            }
            return count;
        }

        public static int KillAll(bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (tween.active && tween.owner == null)
                {
                    tween.DoKill(complete);
                    count++;
                }
            }
            s_tweens.RemoveAll(t => !t.active);
            return count;
        }

        /// <summary>
        /// This matches tweens only by target reference, whereas the library's public DOTween.Pause
        /// takes a target or an id.
        /// </summary>
        internal static int Pause(object target)
        {
            int count = 0;
            foreach (Tween tween in s_tweens)
            {
                if (tween.active && tween.owner == null && ReferenceEquals(tween.target, target) && tween.playing)
                {
                    tween.DoPause();
                    count++;
                }
            }
            return count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            Hook();
            s_tweens.Add(tween);
            return tween;
        }

        private static void Hook()
        {
            if (s_hooked)
                return;
            s_hooked = true;
            Engine.LateTick += Update;
            Engine.Resetting += s_tweens.Clear;
        }

        private static void Update(float deltaTime)
        {
            float unscaled = Time.unscaledDeltaTime;
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (!tween.active || tween.owner != null)
                    continue;
                try
                {
                    tween.Update(tween.isIndependentUpdate ? unscaled : deltaTime);
                }
                catch (Exception e)
                {
                    // as the library's safe mode: a tween whose setter fails is dropped
                    Debug.LogException(e);
                    tween.active = false;
                }
            }
            s_tweens.RemoveAll(t => !t.active || t.owner != null);
        }
    }

    public static class DOVirtual
    {
        // Calls `callback` after `delay` seconds (real time unless ignoreTimeScale is false).
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.DoAppendInterval(delay);
            sequence.onStepComplete = callback;
            sequence.isIndependentUpdate = ignoreTimeScale;
            return sequence;
        }
    }
}
