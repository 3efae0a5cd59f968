// Stand-in for the 2D camera add-on (Com.LuisPedroFonseca.ProCamera2D): easing.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public enum EaseType { EaseInOut, EaseOut, EaseIn, Linear }

    public static class Utils
    {
        // The value between start and end at fraction `value` (clamped to 0..1) of the way, eased.
        public static float EaseFromTo(float start, float end, float value, EaseType type = EaseType.EaseInOut)
        {
            float t = Mathf.Clamp01(value);
            switch (type)
            {
                case EaseType.EaseInOut: t = t * t * (3f - 2f * t); break;
                case EaseType.EaseOut: t = Mathf.Sin(t * Mathf.PI * 0.5f); break;
                case EaseType.EaseIn: t = 1f - Mathf.Cos(t * Mathf.PI * 0.5f); break;
            }
            return start + (end - start) * t;
        }
    }
}
