// Stand-in for the engine (UnityEngine): MovieTexture (an old engine type the game still calls): plays for its duration.
using System.Collections.Generic;

namespace UnityEngine
{
    // No frames are decoded: a movie is a name, a duration and its sound; it runs in real time and stops at its end.
    // The host makes one with new MovieTexture(name, duration[, audioClip]) (the stand-in's own constructor).
    public sealed class MovieTexture : Texture
    {
        private readonly float m_Duration;
        private readonly AudioClip m_AudioClip;
        private bool m_Playing;
        private float m_Time;

        private static readonly List<MovieTexture> s_Ticking = new List<MovieTexture>();
        private static bool s_Hooked;

        public MovieTexture(string name, float duration, AudioClip audioClip = null)
        {
            this.name = name;
            m_Duration = duration;
            m_AudioClip = audioClip;
        }

        public AudioClip audioClip { get { return m_AudioClip; } }
        public float duration { get { return m_Duration; } }
        public bool isPlaying { get { return m_Playing; } }
        public bool isReadyToPlay { get { return true; } }
        public bool loop { get; set; }

        public void Play()
        {
            m_Playing = true;
            if (!s_Hooked)
            {
                s_Hooked = true;
                Engine.LateTick += TickAll;
                Engine.Resetting += () => s_Ticking.Clear();
            }
            if (!s_Ticking.Contains(this)) s_Ticking.Add(this);
        }

        public void Pause() { m_Playing = false; }

        // Stops and rewinds, like the engine.
        public void Stop() { m_Playing = false; m_Time = 0f; }

        private static void TickAll(float deltaTime)
        {
            float dt = Time.unscaledDeltaTime;
            foreach (MovieTexture m in s_Ticking.ToArray())
            {
                if (m == null || !m.m_Playing) { s_Ticking.Remove(m); continue; }
                m.m_Time += dt;
                if (m.m_Time >= m.m_Duration)
                {
                    if (m.loop && m.m_Duration > 0f) m.m_Time %= m.m_Duration;
                    else { m.m_Playing = false; m.m_Time = 0f; s_Ticking.Remove(m); }
                }
            }
        }
    }
}

namespace UnityEngine.Video
{
    // The game imports the namespace (CinemaDirector/PlayVideo.cs) but calls none of its members.
    public sealed class VideoClip : Object
    {
        private VideoClip() { }
    }
}
