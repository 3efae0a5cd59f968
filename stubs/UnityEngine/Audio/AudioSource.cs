// Stand-in for the engine (UnityEngine): AudioSource (plays a clip for its length, advanced each frame) and AudioListener.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        static AudioListener() { Engine.Resetting += () => { volume = 1f; pause = false; }; }

        public static float volume { get; set; } = 1f;
        // While paused, sources advance only if they ignore the listener's pause.
        public static bool pause { get; set; }
    }

    // Nothing is heard: a source keeps its settings and a play position that runs in real time (times pitch).
    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private float m_Volume = 1f;
        private bool m_Playing, m_Paused;
        private float m_Time;              // play position in the clip, seconds
        private float m_Delay;             // before the clip starts (PlayDelayed)
        private float[] m_OneShots = new float[0];   // time left of each PlayOneShot sound

        private static readonly List<AudioSource> s_Ticking = new List<AudioSource>();
        private static bool s_Hooked;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { if (value != m_Clip) { m_Clip = value; m_Playing = false; m_Paused = false; m_Time = 0f; } }
        }

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool ignoreListenerPause { get; set; }

        public bool isPlaying { get { return !m_Paused && (m_Playing || m_OneShots.Length > 0); } }

        public float time
        {
            get { return m_Time; }
            set { m_Time = m_Clip != null ? Mathf.Clamp(value, 0f, m_Clip.length) : 0f; }
        }

        public int timeSamples
        {
            get { return m_Clip != null ? (int)(m_Time * m_Clip.frequency) : 0; }
            set { time = m_Clip != null && m_Clip.frequency > 0 ? (float)value / m_Clip.frequency : 0f; }
        }

        private void OnEnable() { if (playOnAwake && m_Clip != null) Play(); }
        private void OnDisable() { Stop(); }

        // Starts from the current position; a source that is playing starts its clip again.
        public void Play()
        {
            if (m_Clip == null) return;
            if (m_Playing && !m_Paused) m_Time = 0f;
            m_Playing = true;
            m_Paused = false;
            m_Delay = 0f;
            Track();
        }

        public void PlayDelayed(float delay)
        {
            Play();
            m_Delay = Math.Max(0f, delay);
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            float[] shots = new float[m_OneShots.Length + 1];
            Array.Copy(m_OneShots, shots, m_OneShots.Length);
            shots[m_OneShots.Length] = clip.length;
            m_OneShots = shots;
            m_Paused = false;
            Track();
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
            m_Delay = 0f;
            m_OneShots = new float[0];
        }

        public void Pause() { if (m_Playing || m_OneShots.Length > 0) m_Paused = true; }
        public void UnPause() { m_Paused = false; }

        // A source of its own at the position, destroyed once the clip is over.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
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
            float dt = Time.unscaledDeltaTime;
            foreach (AudioSource s in s_Ticking.ToArray())
            {
                if (s == null) { s_Ticking.Remove(s); continue; }
                if (!s.isActiveAndEnabled || s.m_Paused || (AudioListener.pause && !s.ignoreListenerPause)) continue;
                s.Tick(dt);
                if (!s.m_Playing && s.m_OneShots.Length == 0) s_Ticking.Remove(s);
            }
        }

        private void Tick(float dt)
        {
            // A negative pitch still moves the position forward here, at its absolute rate, while
            // Unity plays the clip in reverse.
            float step = dt * Math.Abs(pitch);
            if (m_OneShots.Length > 0)
            {
                List<float> left = new List<float>();
                foreach (float t in m_OneShots) if (t - step > 0f) left.Add(t - step);
                m_OneShots = left.ToArray();
            }
            if (!m_Playing || m_Clip == null) return;
            if (m_Delay > 0f)
            {
                float used = Math.Min(m_Delay, dt);
                m_Delay -= used;
                step = (dt - used) * Math.Abs(pitch);
            }
            m_Time += step;
            float length = m_Clip.length;
            if (m_Time >= length)
            {
                if (loop && length > 0f) m_Time %= length;
                else { m_Playing = false; m_Time = 0f; }
            }
        }
    }
}
