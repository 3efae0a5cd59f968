/*
 * Scene component holding a music clip, an ambience clip and two mixer snapshots set in the
 * Inspector. SceneAudiosData finds it in the loaded scene and copies these four fields into a
 * SceneAudioInfo entry.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace CrossingSouls.Audio
{
    public class SceneAudio : MonoBehaviour
    {
        #region Inspector variables

        [Header("Audios")]
        public AudioClip music;
        public AudioClip ambience;
        [Header("Snapshot")]
        public AudioMixerSnapshot snapshotBackground;
		public AudioMixerSnapshot snapshotSFX;

        #endregion

        /// <summary>
        /// A missing snapshot only logs an error and Awake carries on. Clips are not checked.
        /// </summary>
        void Awake()
        {
            if (snapshotBackground == null)
            {
                Debug.LogError("SceneAudio.Awake: Snapshot of Background Mixer is empty please fill it with the proper Snapshot");
            }
            if(snapshotSFX == null)
            {
                Debug.LogError("SceneAudio.Awake: Snapshot of SFX Mixer is empty please fill it with the proper Snapshot");
            }
        }

    }
}
