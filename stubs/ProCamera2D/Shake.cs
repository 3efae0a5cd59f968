// Stand-in for the 2D camera add-on (Com.LuisPedroFonseca.ProCamera2D): camera shake and its presets.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ShakePreset : ScriptableObject
    {
        public Vector2 Strength = new Vector2(10f, 10f);
        public float Duration = 0.5f;
        public int Vibrato = 10;
        public float Randomness = 0.1f;
        public float Smoothness = 0.1f;
        public bool UseRandomInitialAngle = true;
        public float InitialAngle = -1f;
        public Vector3 Rotation;
        public bool IgnoreTimeScale;
    }

    public class ConstantShakePreset : ScriptableObject
    {
        public float Intensity = 0.3f;
    }

    // A shake moves the object's transform by an offset (x, y) and turns it about z, on top of where the camera
    // is: it goes back and forth Vibrato times over Duration in a direction that starts at InitialAngle (or a
    // random one) and turns by 180 degrees plus up to +-Randomness each time, with the size Strength (per axis)
    // and Rotation.z falling linearly to 0. A constant shake jitters by up to Intensity on each axis every frame
    // until stopped (over a duration it fades out).
    public class ProCamera2DShake : MonoBehaviour
    {
        static ProCamera2DShake s_instance;

        static ProCamera2DShake() { Engine.Resetting += () => s_instance = null; }

        public static ProCamera2DShake Instance
        {
            get
            {
                if (s_instance == null) s_instance = FindObjectOfType<ProCamera2DShake>();
                return s_instance;
            }
        }

        sealed class Run
        {
            public ShakePreset Preset;
            public float Elapsed, Angle;
            public int Step;
        }

        readonly List<Run> m_runs = new List<Run>();
        readonly System.Random m_random = new System.Random();
        ConstantShakePreset m_constant;
        float m_constantFade, m_constantFadeTime;
        internal Vector2 m_applied;
        float m_appliedRotation;

        void Awake() { s_instance = this; }

        void OnDestroy() { if (ReferenceEquals(s_instance, this)) s_instance = null; }

        public void Shake(ShakePreset preset)
        {
            if (preset == null || preset.Duration <= 0f) return;
            float angle = preset.UseRandomInitialAngle ? (float)m_random.NextDouble() * 360f : preset.InitialAngle;
            m_runs.Add(new Run { Preset = preset, Angle = angle });
        }

        public void StopShaking() { m_runs.Clear(); }

        public void ConstantShake(ConstantShakePreset preset)
        {
            m_constant = preset;
            m_constantFade = m_constantFadeTime = 0f;
        }

        public void StopConstantShaking(float duration = 0.3f)
        {
            if (m_constant == null) return;
            if (duration <= 0f) m_constant = null;
            else { m_constantFade = duration; m_constantFadeTime = 0f; }
        }

        void LateUpdate()
        {
            Vector2 offset = Vector2.zero;
            float rotation = 0f;
            foreach (var run in m_runs.ToArray())
            {
                var p = run.Preset;
                if (p == null) { m_runs.Remove(run); continue; }
                run.Elapsed += p.IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                if (run.Elapsed >= p.Duration) { m_runs.Remove(run); continue; }
                float f = run.Elapsed / p.Duration;
                int step = (int)(f * Mathf.Max(1, p.Vibrato));
                if (step != run.Step)
                {
                    run.Step = step;
                    run.Angle += 180f + ((float)m_random.NextDouble() * 2f - 1f) * p.Randomness;
                }
                float size = 1f - f, a = run.Angle * Mathf.Deg2Rad;
                offset += new Vector2(Mathf.Cos(a) * p.Strength.x, Mathf.Sin(a) * p.Strength.y) * size;
                rotation += p.Rotation.z * size * (step % 2 == 0 ? 1f : -1f);
            }
            if (m_constant != null)
            {
                float size = 1f;
                if (m_constantFade > 0f)
                {
                    m_constantFadeTime += Time.deltaTime;
                    size = 1f - m_constantFadeTime / m_constantFade;
                    if (size <= 0f) { m_constant = null; size = 0f; }
                }
                if (m_constant != null)
                    offset += new Vector2((float)m_random.NextDouble() * 2f - 1f, (float)m_random.NextDouble() * 2f - 1f) * m_constant.Intensity * size;
            }

            var position = transform.position;
            transform.position = new Vector3(position.x - m_applied.x + offset.x, position.y - m_applied.y + offset.y, position.z);
            var euler = transform.localEulerAngles;
            transform.localEulerAngles = new Vector3(euler.x, euler.y, euler.z - m_appliedRotation + rotation);
            m_applied = offset;
            m_appliedRotation = rotation;
        }
    }
}
