// Stand-in for the DOTween add-on (DG.Tweening): shortcut tweens on engine components (target = the component).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // ---- Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.ToVector3(() => target.position, x => target.position = Snap(x, snapping), endValue, duration)
                .SetTarget(target);
        }

        // Moves the local y only (x and z stay as they are at each update).
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = snapping ? (float)Math.Round(y) : y;
                target.localPosition = p;
            }, endValue, duration).SetTarget(target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.ToVector3(() => target.localScale, x => target.localScale = x, endValue, duration)
                .SetTarget(target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        // Rotates to the euler angles `endValue`; Fast takes the shortest way round on each axis.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // The mode argument is ignored here, so every call takes the shortest way on each
            // axis. In DOTween, FastBeyond360 can turn past a full circle, and WorldAxisAdd and
            // LocalAxisAdd add the angles to the current rotation. Here, for example, a change of
            // 270 degrees on an axis turns as -90.
            Func<Vector3, Vector3, Vector3> change = (end, start) =>
                new Vector3(Shortest(end.x - start.x), Shortest(end.y - start.y), Shortest(end.z - start.z));
            return DOTween.Add(new TweenerCore<Vector3>(() => target.eulerAngles, x => target.rotation = Quaternion.Euler(x),
                endValue, duration, change, (s, c, t) => s + c * t)).SetTarget(target);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10,
            float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return DOTween.Add(new ShakeTweener(() => target.localPosition, x => target.localPosition = Snap(x, snapping),
                duration, strength, vibrato, randomness, fadeOut)).SetTarget(target);
        }

        // Kills the tweens whose target is `target`; returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        // Pauses the tweens whose target is `target`; returns how many.
        public static int DOPause(this Component target)
        {
            return DOTween.Pause(target);
        }

        // ---- Rigidbody2D (moves it through MovePosition)

        public static Tweener DOMove(this Rigidbody2D target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.ToVector2(() => target.position, x => target.MovePosition(snapping ? new Vector2((float)Math.Round(x.x), (float)Math.Round(x.y)) : x),
                endValue, duration).SetTarget(target);
        }

        internal static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        private static float Shortest(float degrees)
        {
            float d = ((degrees % 360f) + 540f) % 360f - 180f;
            return d;
        }

        internal static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        }
    }
}
