/*
 * Serializable per-scene record with a scene name, music and ambience clips and two mixer
 * snapshots; SceneAudiosData keeps a list of these. Read-only properties expose the fields. The
 * name is fixed at construction, while Update refills the four audio fields from a SceneAudio.
 * With the one-argument constructor every audio property returns null until Update is called.
 */
using UnityEngine;
using UnityEngine.Audio;

using CrossingSouls.Audio;

namespace CrossingSouls.Audio
{
    /// <summary>
    /// Stores a specific SceneAudio
    /// </summary>
    [System.Serializable]
    public class SceneAudioInfo
    {
        #region Variables

        /// <summary>
        /// Private fields marked SerializeField, so Unity stores them inside the SceneAudiosData
        /// asset while only the getters are public.
        /// </summary>
        [SerializeField]
        private string _sceneName;
        [SerializeField]
        private AudioClip _music;
        [SerializeField]
        private AudioClip _ambience;
        [SerializeField]
        private AudioMixerSnapshot _snapshotBackground;
        [SerializeField]
        private AudioMixerSnapshot _snapshotSFX;

        #endregion

        #region Serializable constructors

        public SceneAudioInfo(string sceneName)
        {
            _sceneName = sceneName;

            _music = null;
            _ambience = null;
            _snapshotBackground = null;
            _snapshotSFX = null;
        }

        /// <summary>
        /// Reads the four public fields of sceneAudio directly, so sceneAudio must not be null.
        /// Later Inspector changes reach this entry only through Update.
        /// </summary>
        public SceneAudioInfo(string sceneName, SceneAudio sceneAudio)
        {
            _sceneName = sceneName;

            _music = sceneAudio.music;
            _ambience = sceneAudio.ambience;
            _snapshotBackground = sceneAudio.snapshotBackground;
            _snapshotSFX = sceneAudio.snapshotSFX;
        }

        #endregion

        #region Properties

        public string SceneName
        {
            get
            {
                return _sceneName;
            }
        }

        public AudioClip Music
        {
            get
            {
                return _music;
            }
        }

        public AudioClip Ambience
        {
            get
            {
                return _ambience;
            }
        }

        public AudioMixerSnapshot SnapshotBackground
        {
            get
            {
                return _snapshotBackground;
            }
        }

        public AudioMixerSnapshot SnapshotSFX
        {
            get
            {
                return _snapshotSFX;
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Not a Unity message, because this class is not a MonoBehaviour, so it runs only when
        /// called. It overwrites all four audio fields but keeps _sceneName, so the entry stays
        /// keyed to the same scene.
        /// </summary>
        public void Update(SceneAudio sceneAudio)
        {
            _music = sceneAudio.music;
            _ambience = sceneAudio.ambience;
            _snapshotBackground = sceneAudio.snapshotBackground;
            _snapshotSFX = sceneAudio.snapshotSFX;
        }

        #endregion
    }
}
