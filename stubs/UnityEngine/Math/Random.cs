// Stand-in for the engine (UnityEngine): Random, the engine's seeded random numbers.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Random = new System.Random();

        /// <summary>
        /// This reseeds a System.Random, so a given seed yields a different sequence here than the
        /// engine's own generator gives for the same seed.
        /// </summary>
        public static void InitState(int seed) { s_Random = new System.Random(seed); }

        // Float in [0, 1], both ends included.
        public static float value { get { return (float)(s_Random.Next(0, 16777217) / 16777216.0); } }

        // Float range: max included.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        // Int range: max excluded (when max < min, the result lies in (max, min]).
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return s_Random.Next(min, max);
            return min - s_Random.Next(0, min - max);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); }
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = Color.HSVToRGB(h, s, v);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
