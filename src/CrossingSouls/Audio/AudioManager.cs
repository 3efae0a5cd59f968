/*
 * Owns the music and ambience AudioSources and the audio mixers, and switches their snapshots and
 * volumes to match the current scene. On start it waits a frame and mutes the music/ambience, SFX
 * and movie mixers. After 0.1 s it starts the active scene's clips from the SceneAudiosData asset
 * and blends to that scene's snapshots or to the defaults. Other code reaches it through the
 * singleton Instance: the snapshot coroutines are meant to be yielded so the caller waits out the
 * blend, the clip methods restart a source from scratch, and the static helpers spawn short-lived
 * objects for one-shot sounds. Master volumes arrive as 0–100 and are converted to decibels before
 * going to the exposed mixer parameters.
 */
using UnityEngine;
using UnityEngine.Audio;

using System.Collections;
using System.Collections.Generic;

namespace CrossingSouls.Audio
{
    [Prefab ("", true, false)]
    public class AudioManager : Singleton<AudioManager>
    {
        #region Constants

        public const float EXTRA_TIME_FADE = 0.2f;
        public const float CHARLIE_TRANSITION_TIME = 1f;
        public const float NORMAL_OFFSET_PERCENTAGE = 2f;
        
        /// <summary>
        /// Names handed to FindSnapshot on the music/ambience mixer; each must match a snapshot
        /// name in that mixer asset exactly, or FindSnapshot returns null.
        /// </summary>
        public const string MUSICAMBIENCE_DEFAULT = "Default";
        public const string MUSICAMBIENCE_INTERIORS = "Interiors";
        public const string MUSICAMBIENCE_MUTE_AMBIENCE = "Mute Ambience";
        public const string MUSICAMBIENCE_MUTE_MUSIC = "Mute Music";
        public const string MUSICAMBIENCE_MUTE_ALL = "Mute All";
        public const string MUSICAMBIENCE_MUSIC_ENHACED = "Music Enhaced";
        public const string MUSICAMBIENCE_PAUSE_INVENTORY = "Pause-Inventory";

        /// <summary>
        /// Snapshot names looked up on the movies mixer; Init uses MOVIES_DEFAULT and passes the
        /// literal "Mute", which equals MOVIES_MUTE.
        /// </summary>
        public const string MOVIES_DEFAULT = "Default";
        public const string MOVIES_MUTE = "Mute";

        /// <summary>
        /// Snapshot names for the SFX mixer; SceneLoader passes matching literals such as "Default"
        /// and "Dialogues" instead of these constants.
        /// </summary>
        public const string SFX_DEFAULT = "Default";
        public const string SFX_MAIN_MENU = "Main Menu";
        public const string SFX_PAUSE = "Pause";
        public const string SFX_INVENTORY = "Inventory";
        public const string SFX_MUTE_ALL = "Mute";
        public const string SFX_REVERB_LOW = "Reverb_Low";
        public const string SFX_REVERB_MEDIUM = "Reverb_Medium";
        public const string SFX_DIALOGUES = "Dialogues";

        #endregion

        #region Serialized Variables

        /// <summary>
        /// Lookup table from scene name to that scene's clips and snapshots, read through
        /// GetSceneAudioInfo.
        /// </summary>
        [Header("SceneAudio Database")]
        [SerializeField]
        private SceneAudiosData sceneAudiosData;

        /// <summary>
        /// Long-running sources: the clip methods replace and restart their clips, and SceneLoader
        /// compares their current clip to decide whether a scene change needs a new track.
        /// </summary>
        [Header("AudioSources")]
        [SerializeField]
        private AudioSource _musicAudioSource;
        [SerializeField]
        private AudioSource _ambientAudioSource;

        /// <summary>
        /// Mixers holding the exposed parameters "BackgroundVolume" and "SFXVolume", which the
        /// master volume methods write in decibels.
        /// </summary>
        [Header("AudioMixer MasterVolumen")]
        [SerializeField]
        private AudioMixer _masterBackground;
        [SerializeField]
        private AudioMixer _masterSFX;

        /// <summary>
        /// Mixers whose snapshots are switched by name; the movies mixer also carries the exposed
        /// "MoviesVolume" parameter.
        /// </summary>
        [Header("AudioMixer")]
        [SerializeField]
        private AudioMixer _musicAmbienceMixer;
        [SerializeField]
        private AudioMixer _sfxMixer;
        [SerializeField]
        private AudioMixer _moviesMixer;

        #endregion

        #region Private Variables

        private float _snapshotTransitionTime;

        #endregion

        #region Getters

        public AudioClip MusicClip { get { return _musicAudioSource.clip; } }
        public AudioClip AmbienceClip { get { return _ambientAudioSource.clip; } }

        public AudioSource MusicAudioSource { get { return _musicAudioSource; } }
        public AudioSource AmbienceAudioSource { get { return _ambientAudioSource; } }

        public AudioMixer MusicAmbienceMixer { get { return _musicAmbienceMixer; } }
        public AudioMixer SFXMixer { get { return _sfxMixer; } }
        public AudioMixer MoviesMixer { get { return _moviesMixer; } }

        /// <summary>
        /// The setter clamps to a minimum of 0.25 s, so assigning 0.1 or a negative value stores
        /// 0.25.
        /// </summary>
        public float SnapshotTransitionTime { 
            get { return _snapshotTransitionTime; } 
            set { _snapshotTransitionTime = (value < 0.25f) ? 0.25f : value; }
        }

        #endregion

        #region MonoBehaviour

        void Awake()
        {
            StartCoroutine( Init() );
        }

        /// <summary>
        /// Runs as a coroutine from Awake, and the first yield defers the work by one frame. Every
        /// mixer is then muted, and the 0.1 s wait lets that mute complete, so the scene's clips
        /// start silent and rise over the 1.2 s blend.
        /// </summary>
        IEnumerator Init()
        {
            yield return null;

            // Muteamos todo
            _musicAmbienceMixer.FindSnapshot(MUSICAMBIENCE_MUTE_ALL).TransitionTo( 0.1f );
            _sfxMixer.FindSnapshot("Mute").TransitionTo( 0.1f );
            _moviesMixer.FindSnapshot("Mute").TransitionTo( 0.1f );

            // Esperamos y ponemos la musica y ambiente basado en la escena en la que estamos
            yield return new WaitForSeconds(0.1f);

            var currentScene = GetSceneAudioInfo( UnityEngine.SceneManagement.SceneManager.GetActiveScene().name );
            // A scene without an entry skips the clip and snapshot setup and stays on the Mute All
            // and Mute snapshots, and only the movies mixer is restored below. Each conditional
            // uses the scene's own snapshot when one is assigned and the mixer's Default
            // otherwise.
            if ( currentScene != null )
            {
                ChangeAmbientClip(currentScene.Ambience, 0, 1);
                ChangeMusicClip(currentScene.Music, 0, 1);

                (currentScene.SnapshotBackground ? currentScene.SnapshotBackground : _musicAmbienceMixer.FindSnapshot(MUSICAMBIENCE_DEFAULT)).TransitionTo(1.2f);
                (currentScene.SnapshotSFX ? currentScene.SnapshotSFX : _sfxMixer.FindSnapshot(SFX_DEFAULT)).TransitionTo(1.2f);
            }

            // Activamos los efectos del movie (si hubiese, el de pantalla negra)
            _moviesMixer.FindSnapshot(AudioManager.MOVIES_DEFAULT).TransitionTo( 1.2f );
        }

        #endregion

        #region Snapshot Launch Effect
        /// <summary>
        /// Starts the blend, then counts inTime down by frame time, so a caller that yields this
        /// coroutine resumes once the blend should be done; with inTime 1 at 60 fps that is about
        /// 60 frames. An unknown snapshot name is logged and ends the coroutine at once. An inTime
        /// of zero or less ends it without waiting a frame.
        /// </summary>
        public IEnumerator SnapshotInMusicAmbience(string snaptshot, float inTime)
        {
            var _snapshot = _musicAmbienceMixer.FindSnapshot( snaptshot );
            if (_snapshot == null) {
                Debug.LogErrorFormat("AudioManager.SnapshotInMusicAmbience: The Snapshot <b>{0}</b> was not found in the MusicAmbience Mixer", snaptshot);
                yield break;
            }

            _snapshot.TransitionTo( inTime );
            
            float t = inTime;
            while ( t > 0 ) {
                t -= Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Same pattern as SnapshotInMusicAmbience, applied to the SFX mixer.
        /// </summary>
        public IEnumerator SnapshotInSFX(string snaptshot, float inTime)
        {
            var _snapshot = _sfxMixer.FindSnapshot( snaptshot );
            if (_snapshot == null) {
                Debug.LogErrorFormat("AudioManager.SnapshotInSFX: The Snapshot <b>{0}</b> was not found in the SFX Mixer", snaptshot);
                yield break;
            }

            _snapshot.TransitionTo( inTime );

            float t = inTime;
            while ( t > 0 ) {
                t -= Time.deltaTime;
                yield return null;
            }
        }
        #endregion

        #region Change Managment

        /// <summary>
        /// Stops before swapping, so the new clip always starts at timeSample (a position in
        /// samples, 0 being the start) with the given volume, even when newClip is the clip already
        /// playing.
        /// </summary>
        public void ChangeAmbientClip(AudioClip newClip, int timeSample = 0, float volume = 1f)
        {
            _ambientAudioSource.Stop();

            _ambientAudioSource.clip = newClip;
            _ambientAudioSource.timeSamples = timeSample;
            _ambientAudioSource.volume = volume;

            _ambientAudioSource.Play();
        }

        /// <summary>
        /// Mirror of ChangeAmbientClip for the music source; SceneLoader passes null here to clear
        /// the music while Charlie's ambience plays.
        /// </summary>
        public void ChangeMusicClip(AudioClip newClip, int timeSample = 0, float volume = 1f)
        {
            _musicAudioSource.Stop();

            _musicAudioSource.clip = newClip;
            _musicAudioSource.timeSamples = timeSample;
            _musicAudioSource.volume = volume;
            
            _musicAudioSource.Play();
        }

        /// <summary>
        /// Runs the crossfade as a coroutine on this component, so it stops if this GameObject is
        /// deactivated or destroyed.
        /// </summary>
        public void Crossfade(AudioSource source, AudioSource destination, AudioClip destinationClip, float crossfadeTime)
        {
            StartCoroutine( CrossfadeCO(source, destination, destinationClip, crossfadeTime) );
        }

        /// <summary>
        /// Raises destination volume from 0 toward 1 at 1/crossfadeTime per second while source
        /// falls by the same amount; with crossfadeTime 2, _step is 0.5, so after 1 s both sit near
        /// 0.5. When the time is up, source takes the new clip at destination's sample position and
        /// full volume, and destination is stopped. Source is left as the playing channel with no
        /// jump in playback position.
        /// </summary>
        private IEnumerator CrossfadeCO(AudioSource source, AudioSource destination, AudioClip destinationClip, float crossfadeTime)
        {
            float _timer = 0.0f;
            float _step = 1/crossfadeTime;

            destination.volume = 0;
            destination.clip = destinationClip;
            destination.Play();

            float _t = Time.time;
            while (_t + crossfadeTime > Time.time)
            {
                _timer = Mathf.Clamp01(_timer + _step * Time.deltaTime);

                destination.volume = _timer;
                source.volume = 1 - _timer;

                yield return null;
            }
            source.Stop();

            source.clip = destinationClip;
            source.timeSamples = destination.timeSamples;
            source.volume = 1;
            source.Play();
            destination.Stop();
        }

        #endregion

        #region Volumes
        public void ChangeMusicMasterVolume(float volume)
        {
            // -80 to indicate to the mixer the silent mode
            _masterBackground.SetFloat("BackgroundVolume", LinearDB(volume) ); 
        }

        public void ChangeSFXMasterVolume(float volume)
        {
            // -80 to indicate to the mixer the silent mode
            _masterSFX.SetFloat("SFXVolume", LinearDB(volume) );
        }

        public void ChangeMoviesMasterVolume(float volume)
        {
            MoviesMixer.SetFloat("MoviesVolume", LinearDB( volume ));
        }

        /// <summary>
        /// Maps a 0–100 slider value to decibels. 100 gives 20·log10(1) = 0 dB, 50 gives about
        /// −6.02 dB and 10 gives −20 dB. Exactly 0 skips the log, which would be negative infinity,
        /// and returns the −80 floor.
        /// </summary>
        private float LinearDB(float volume)
        {
            return (volume != 0) ? (20f * Mathf.Log10(volume/100)) : -80;
        }
        #endregion

        #region Get Audio Info
        /// <summary>
        /// Goes through the singleton instance to the database asset; callers here treat a null
        /// result as a scene without audio data.
        /// </summary>
        public static SceneAudioInfo GetSceneAudioInfo(string sceneName)
        {
            return Singleton<AudioManager>.Instance.sceneAudiosData.GetSceneAudioInfo(sceneName);
        }
        #endregion

        #region Static Methods
        
        /// <summary>
        /// Creates a temporary GameObject with its own non-looping AudioSource routed to group.
        /// spatialBlend 0 plays the clip as 2D and 1 as fully 3D at the object's position, which is
        /// the world origin because the object is never moved. A null clip creates nothing, and
        /// otherwise the object is destroyed after the clip's length in seconds.
        /// </summary>
        public static void PlayOneShotClip(AudioClip newClip, float volume, AudioMixerGroup group, float spatialBlend = 0f)
        {
            // Si no hay clip nos vamos
            if (newClip == null)
                return;

            // Creamos el audio
            var newGO = new GameObject("One Shot Clip");     
            
            var source = newGO.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = false;
            source.clip = newClip;
            source.volume = volume;
            source.outputAudioMixerGroup = group;
            source.spatialBlend = spatialBlend;

            // Start Playing
            source.Play();

            // Destroy it when it ends
            GameObject.Destroy(newGO, newClip.length);
        }

        /// <summary>
        /// Same as PlayOneShotClip, except the object is marked DontDestroyOnLoad, so the sound
        /// keeps playing through a scene change and is removed only by the timed Destroy.
        /// </summary>
        public static void PlayOneShotClipDontDestroy(AudioClip newClip, float volume, AudioMixerGroup group, float spatialBlend = 0f)
        {
            // Si no hay clip nos vamos
            if (newClip == null)
                return;

            // Creamos el audio
            var newGO = new GameObject("One Shot Clip");

            var source = newGO.AddComponent<AudioSource>();
            GameObject.DontDestroyOnLoad(newGO);
            source.playOnAwake = false;
            source.loop = false;
            source.clip = newClip;
            source.volume = volume;
            source.outputAudioMixerGroup = group;
            source.spatialBlend = spatialBlend;

            // Start Playing
            source.Play();

            // Destroy it when it ends
            GameObject.Destroy(newGO, newClip.length);
        }
        #endregion
    }
}
