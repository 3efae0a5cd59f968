// Stand-in for the engine (UnityEngine): AudioClip, a sound's length and format (the host makes them with AudioClip.Create).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private int m_Samples, m_Channels, m_Frequency;
        private bool m_Stream;

        // An empty clip (no samples, length 0): the engine version the game targets lets callers make one.
        public AudioClip() { }

        // No sample data is kept: a clip is its length, channels and frequency.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            clip.m_Stream = stream;
            return clip;
        }

        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
    }
}
