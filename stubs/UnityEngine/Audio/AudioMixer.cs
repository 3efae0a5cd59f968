// Stand-in for the engine (UnityEngine.Audio): AudioMixer (exposed parameters, groups, snapshots), AudioMixerGroup, AudioMixerSnapshot.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode { Normal = 0, UnscaledTime = 1 }

    // The engine loads mixers from assets; here the host builds one (the stand-in's own API, PascalCase):
    //   var mixer = new AudioMixer("SFX");
    //   mixer.AddGroup("Master/Objects");          // parents ("Master") are made too
    //   mixer.AddSnapshot("Snapshot"); mixer.AddSnapshot("Mute");   // the first one is the current snapshot
    //   mixer.ExposeParameter("SFXVolume", 0f);     // SetFloat/GetFloat only know exposed parameters
    // and reads back CurrentSnapshot, TransitionTime and SnapshotWeights.
    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        private readonly List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();
        private readonly Dictionary<string, float> m_Defaults = new Dictionary<string, float>();
        private readonly Dictionary<string, float> m_Set = new Dictionary<string, float>();

        public AudioMixer(string name) { this.name = name; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }

        // Own API: the snapshot the mixer was last sent to, with the transition time and the weights it was given.
        public AudioMixerSnapshot CurrentSnapshot { get; private set; }
        public float TransitionTime { get; private set; }
        public Dictionary<AudioMixerSnapshot, float> SnapshotWeights { get; private set; } = new Dictionary<AudioMixerSnapshot, float>();

        public AudioMixerGroup AddGroup(string path)
        {
            foreach (AudioMixerGroup g in m_Groups) if (g.Path == path) return g;
            int slash = path.LastIndexOf('/');
            if (slash > 0) AddGroup(path.Substring(0, slash));
            AudioMixerGroup group = new AudioMixerGroup(this, path);
            m_Groups.Add(group);
            return group;
        }

        public AudioMixerSnapshot AddSnapshot(string snapshotName)
        {
            AudioMixerSnapshot existing = FindSnapshot(snapshotName);
            if (existing != null) return existing;
            AudioMixerSnapshot snapshot = new AudioMixerSnapshot(this, snapshotName);
            m_Snapshots.Add(snapshot);
            if (CurrentSnapshot == null) Record(new[] { snapshot }, new[] { 1f }, 0f);
            return snapshot;
        }

        public void ExposeParameter(string parameterName, float value) { m_Defaults[parameterName] = value; }

        // Engine API.
        public bool SetFloat(string name, float value)
        {
            if (!m_Defaults.ContainsKey(name)) return false;
            m_Set[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (m_Set.TryGetValue(name, out value)) return true;
            return m_Defaults.TryGetValue(name, out value);
        }

        // The parameter goes back to its snapshot value.
        public bool ClearFloat(string name)
        {
            if (!m_Defaults.ContainsKey(name)) return false;
            m_Set.Remove(name);
            return true;
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            foreach (AudioMixerSnapshot s in m_Snapshots) if (s.name == name) return s;
            return null;
        }

        // Groups whose path holds subPath as whole segments ("Objects" finds "Master/SFX/Objects").
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            List<AudioMixerGroup> found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup g in m_Groups)
            {
                if (string.IsNullOrEmpty(subPath) || ("/" + g.Path + "/").IndexOf("/" + subPath.Trim('/') + "/", StringComparison.OrdinalIgnoreCase) >= 0)
                    found.Add(g);
            }
            return found.ToArray();
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            Record(snapshots, weights, timeToReach);
        }

        internal void Record(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            Dictionary<AudioMixerSnapshot, float> w = new Dictionary<AudioMixerSnapshot, float>();
            AudioMixerSnapshot best = null;
            float bestWeight = float.NegativeInfinity;
            for (int i = 0; i < snapshots.Length; i++)
            {
                float weight = i < weights.Length ? weights[i] : 0f;
                w[snapshots[i]] = weight;
                if (weight > bestWeight) { best = snapshots[i]; bestWeight = weight; }
            }
            SnapshotWeights = w;
            CurrentSnapshot = best;
            TransitionTime = timeToReach;
        }
    }

    public class AudioMixerGroup : Object
    {
        private readonly AudioMixer m_Mixer;

        internal AudioMixerGroup(AudioMixer mixer, string path)
        {
            m_Mixer = mixer;
            Path = path;
            int slash = path.LastIndexOf('/');
            name = slash >= 0 ? path.Substring(slash + 1) : path;
        }

        public AudioMixer audioMixer { get { return m_Mixer; } }

        // Own API: the group's path from the master group ("Master/SFX/Objects").
        public string Path { get; private set; }
    }

    public class AudioMixerSnapshot : Object
    {
        private readonly AudioMixer m_Mixer;

        internal AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            m_Mixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get { return m_Mixer; } }

        public void TransitionTo(float timeToReach) { m_Mixer.Record(new[] { this }, new[] { 1f }, timeToReach); }
    }
}
