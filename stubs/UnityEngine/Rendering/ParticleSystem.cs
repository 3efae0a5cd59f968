// Stand-in for the engine (UnityEngine): ParticleSystem (counted particles with lifetimes, advanced each frame) and its renderer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Curve and TwoCurves modes; with only constant modes here, the time argument
    /// of Evaluate never changes a result.
    /// </summary>
    public enum ParticleSystemCurveMode { Constant = 0, TwoConstants = 3 }

    /// <summary>
    /// Unity also has Gradient, TwoGradients and RandomColor modes, which this stub lacks.
    /// </summary>
    public enum ParticleSystemGradientMode { Color = 0, TwoColors = 2 }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    /// <summary>
    /// Empty here, while Unity's ParticleSystemRenderer adds render mode, alignment and mesh
    /// settings; with no bounds override it reports a point bound and is never visible.
    /// </summary>
    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_Mode;
            private float m_Min, m_Max;

            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_Min = m_Max = constant; }
            public MinMaxCurve(float min, float max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_Min = min; m_Max = max; }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_Max; } set { m_Min = m_Max = value; } }
            public float constantMin { get { return m_Min; } set { m_Min = value; } }
            public float constantMax { get { return m_Max; } set { m_Max = value; } }

            public float Evaluate(float time, float lerpFactor)
            {
                return m_Mode == ParticleSystemCurveMode.Constant ? m_Max : m_Min + (m_Max - m_Min) * lerpFactor;
            }
            public float Evaluate(float time) { return Evaluate(time, 1f); }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            private ParticleSystemGradientMode m_Mode;
            private Color m_Min, m_Max;

            public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_Min = m_Max = color; }
            public MinMaxGradient(Color min, Color max) { m_Mode = ParticleSystemGradientMode.TwoColors; m_Min = min; m_Max = max; }

            public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public Color color { get { return m_Max; } set { m_Min = m_Max = value; } }
            public Color colorMin { get { return m_Min; } set { m_Min = value; } }
            public Color colorMax { get { return m_Max; } set { m_Max = value; } }

            public Color Evaluate(float time, float lerpFactor)
            {
                return m_Mode == ParticleSystemGradientMode.Color ? m_Max : Color.Lerp(m_Min, m_Max, lerpFactor);
            }
            public Color Evaluate(float time) { return Evaluate(time, 1f); }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        // Modules are views on the system, like the engine's: a copy of the struct still sets the system's values.
        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            public float simulationSpeed { get { return m_System.m_SimulationSpeed; } set { m_System.m_SimulationSpeed = value; } }
            public int maxParticles { get { return m_System.m_MaxParticles; } set { m_System.m_MaxParticles = value; } }
            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value; } }
            public MinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
            public MinMaxCurve startRotation { get { return m_System.m_StartRotation; } set { m_System.m_StartRotation = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return m_System.m_RateOverTime.constantMax; } set { m_System.m_RateOverTime = value; } }
        }

        private enum State { Stopped, Playing, Paused }

        private float m_Duration = 5f;
        private bool m_Loop = true;
        private bool m_PlayOnAwake = true;
        private float m_SimulationSpeed = 1f;
        private int m_MaxParticles = 1000;
        private MinMaxCurve m_StartLifetime = 5f;
        private MinMaxCurve m_StartSize = 1f;
        private MinMaxCurve m_StartSpeed = 5f;
        private MinMaxCurve m_StartRotation = 0f;
        private MinMaxGradient m_StartColor = Color.white;
        private bool m_EmissionEnabled = true;
        private MinMaxCurve m_RateOverTime = 10f;

        private State m_State = State.Stopped;
        private bool m_Emitting;
        private float m_Time;
        private float m_EmitCarry;
        private float[] m_Lifetimes = new float[0];   // remaining life of each particle (replaced, never changed in place)

        private static readonly List<ParticleSystem> s_Ticking = new List<ParticleSystem>();
        /// <summary>
        /// Unity seeds each system from its randomSeed setting; this stub has no seed setting and
        /// draws every random value from one shared generator.
        /// </summary>
        private static readonly System.Random s_Random = new System.Random();
        private static bool s_Hooked;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool isPlaying { get { return m_State == State.Playing; } }
        public bool isPaused { get { return m_State == State.Paused; } }
        public bool isStopped { get { return m_State == State.Stopped && m_Lifetimes.Length == 0; } }
        public bool isEmitting { get { return m_State == State.Playing && m_Emitting; } }
        public int particleCount { get { return m_Lifetimes.Length; } }
        public float time { get { return m_Time; } set { m_Time = value; } }

        private void OnEnable() { if (m_PlayOnAwake) Play(false); }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>();
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.m_State == State.Stopped) { ps.m_Time = 0f; ps.m_EmitCarry = 0f; }
                ps.m_State = State.Playing;
                ps.m_Emitting = true;
                ps.Track();
            }
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_State = State.Stopped;
                ps.m_Emitting = false;
                ps.m_Time = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Lifetimes = new float[0];
            }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.m_State = State.Paused;
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Lifetimes = new float[0];
        }

        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.m_State == State.Playing || ps.m_Lifetimes.Length > 0) return true;
            return false;
        }

        // Emits now, whether playing or not, like the engine.
        public void Emit(int count)
        {
            // A particle here is only a remaining lifetime: unlike Unity's particles it has no
            // position, velocity, size, rotation or colour, so start size, speed, rotation and
            // colour are stored but never read by the simulation.
            int n = Math.Min(count, m_MaxParticles - m_Lifetimes.Length);
            if (n <= 0) return;
            float[] lives = new float[m_Lifetimes.Length + n];
            Array.Copy(m_Lifetimes, lives, m_Lifetimes.Length);
            for (int i = m_Lifetimes.Length; i < lives.Length; i++)
                lives[i] = m_StartLifetime.Evaluate(m_Time, (float)s_Random.NextDouble());
            m_Lifetimes = lives;
            Track();
        }

        private void Track()
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                Engine.LateTick += TickAll;
                Engine.Resetting += () => s_Ticking.Clear();
            }
            if (!s_Ticking.Contains(this)) s_Ticking.Add(this);
        }

        private static void TickAll(float deltaTime)
        {
            foreach (ParticleSystem ps in s_Ticking.ToArray())
            {
                if (ps == null) { s_Ticking.Remove(ps); continue; }
                if (!ps.gameObject.activeInHierarchy || ps.m_State == State.Paused) continue;
                ps.Tick(deltaTime * ps.m_SimulationSpeed);
                if (ps.m_State == State.Stopped && ps.m_Lifetimes.Length == 0) s_Ticking.Remove(ps);
            }
        }

        // Particles age and die; a playing system emits over its duration, loops or stops emitting at the end,
        // and a non-looping one stops once its duration is over and its last particle is gone.
        private void Tick(float dt)
        {
            if (dt <= 0f) return;
            List<float> alive = new List<float>(m_Lifetimes.Length);
            foreach (float life in m_Lifetimes) if (life - dt > 0f) alive.Add(life - dt);
            m_Lifetimes = alive.ToArray();

            if (m_State != State.Playing) return;
            float step = dt;
            if (m_Emitting && !m_Loop && m_Time + step > m_Duration) step = Math.Max(0f, m_Duration - m_Time);
            if (m_Emitting && m_EmissionEnabled)
            {
                m_EmitCarry += m_RateOverTime.Evaluate(m_Time, (float)s_Random.NextDouble()) * step;
                int count = (int)m_EmitCarry;
                m_EmitCarry -= count;
                Emit(count);
            }
            m_Time += dt;
            if (m_Time >= m_Duration)
            {
                if (m_Loop) m_Time %= Math.Max(m_Duration, 1e-6f);
                else
                {
                    m_Time = m_Duration;
                    m_Emitting = false;
                    if (m_Lifetimes.Length == 0) m_State = State.Stopped;
                }
            }
        }
    }
}
