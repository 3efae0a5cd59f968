// Stand-in for the engine (UnityEngine): Time, advanced by the frame driver (Engine.Frame).
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_unscaledTime, s_fixedTime, s_realtime;
        internal static float s_deltaTime, s_unscaledDeltaTime;
        internal static bool s_inFixedStep;
        static float s_timeScale = 1f;

        public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
        public static float unscaledTime { get { return (float)s_unscaledTime; } }
        /// <summary>
        /// Advances only by the frame step passed to Advance, unlike Unity, which reads a real
        /// clock.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_realtime; } }
        public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelLoadTime); } }
        internal static double s_levelLoadTime;
        public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        /// <summary>
        /// Gives the raw scaled delta here, unlike Unity, which smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return s_deltaTime; } }
        public static float fixedTime { get { return (float)s_fixedTime; } }
        public static float fixedUnscaledTime { get { return (float)s_fixedTime; } }
        public static float fixedDeltaTime { get; set; }
        public static float maximumDeltaTime { get; set; }
        public static int frameCount { get; internal set; }
        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        static Time() { Reset(); }

        internal static void Reset()
        {
            s_time = s_unscaledTime = s_fixedTime = s_realtime = s_levelLoadTime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_inFixedStep = false;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
            frameCount = 0;
        }

        internal static void Advance(float dt)
        {
            s_unscaledDeltaTime = dt;
            s_deltaTime = dt * s_timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += dt;
            s_realtime += dt;
        }
    }
}
