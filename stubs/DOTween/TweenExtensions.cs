// Stand-in for the DOTween add-on (DG.Tweening): settings, callbacks, sequence building and control of a tween.
// Every method tolerates a null or killed tween.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
                t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.started)
                t.delay = delay;
            return t;
        }

        // loops: -1 plays forever.
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            // DOTween ignores SetLoops once the tween has started, but this stub changes the loop
            // count, and the LoopType in the overload below, at any time.
            if (t != null)
                t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null)
                t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null)
                t.id = id;
            return t;
        }

        // The end value becomes an offset from the start value.
        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (t != null && !t.started)
                t.isRelative = true;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
                t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
                t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
                t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
                t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
                t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.active)
                s.DoAppend(t);
            return s;
        }

        // Adds `t` at the start of the last item added.
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && s.active)
                s.DoJoin(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && s.active)
                s.DoInsert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.active)
                s.DoAppendInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && s.active && callback != null)
                s.DoAppendCallback(callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null)
                t.DoPlay();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null)
                t.DoPause();
            return t;
        }

        // Kills the tween (after sending it to its end if `complete`); OnKill fires.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
                t.DoKill(complete);
        }

        // Sends the tween to its end (not an infinitely looping one): OnComplete fires, then it is killed.
        public static void Complete(this Tween t)
        {
            if (t != null)
                t.DoComplete();
        }

        /// <summary>
        /// DOTween's Restart also takes a changeDelayTo argument, which this stub lacks.
        /// </summary>
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null)
                return;
            t.DoRewind(includeDelay);
            t.DoPlay();
        }

        // Back to the start values, paused.
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t != null)
                t.DoRewind(includeDelay);
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.playing;
        }

        public static bool IsComplete(this Tween t)
        {
            return t != null && t.active && t.complete;
        }
    }
}
