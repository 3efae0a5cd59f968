// Stand-in for the DOTween add-on (DG.Tweening): the standard ease curves.
using System;

namespace DG.Tweening
{
    internal static class EaseCurves
    {
        /// <summary>
        /// The overshoot is fixed for every Back ease in this stub, whereas the library lets each
        /// tween set it through SetEase, with 1.70158 as its default.
        /// </summary>
        private const float BackOvershoot = 1.70158f;

        // Eased progress for t in [0, 1] (0 at 0 and 1 at 1; Back and Elastic go past the ends).
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return In(t, 2);
                case Ease.Unset:
                case Ease.OutQuad: return Out(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2 : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0, 1 - t * t));
                case Ease.OutCirc: return (float)Math.Sqrt(Math.Max(0, 1 - (t - 1) * (t - 1)));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? (1f - (float)Math.Sqrt(Math.Max(0, 1 - 4 * t * t))) / 2
                        : ((float)Math.Sqrt(Math.Max(0, 1 - (2 - 2 * t) * (2 - 2 * t))) + 1f) / 2;
                // The amplitude and period of the elastic eases are fixed in these formulas,
                // whereas the library lets each tween set both through SetEase.
                case Ease.InElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * (2 * Math.PI / 3)));
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * (2 * Math.PI / 3))) + 1f;
                case Ease.InOutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return t < 0.5f
                        ? -(float)(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * (2 * Math.PI / 4.5))) / 2
                        : (float)(Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * (2 * Math.PI / 4.5))) / 2 + 1f;
                case Ease.InBack: return t * t * ((BackOvershoot + 1) * t - BackOvershoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((BackOvershoot + 1) * t + BackOvershoot) + 1f;
                case Ease.InOutBack:
                {
                    const float s = BackOvershoot * 1.525f;
                    return t < 0.5f
                        ? (2 * t) * (2 * t) * ((s + 1) * 2 * t - s) / 2
                        : ((2 * t - 2) * (2 * t - 2) * ((s + 1) * (2 * t - 2) + s) + 2) / 2;
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2 * t)) / 2 : (1f + OutBounce(2 * t - 1f)) / 2;
                default: return t;
            }
        }

        private static float In(float t, int power)
        {
            return (float)Math.Pow(t, power);
        }

        private static float Out(float t, int power)
        {
            return 1f - (float)Math.Pow(1 - t, power);
        }

        private static float InOut(float t, int power)
        {
            return t < 0.5f
                ? (float)(Math.Pow(2, power - 1) * Math.Pow(t, power))
                : 1f - (float)Math.Pow(-2 * t + 2, power) / 2;
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
