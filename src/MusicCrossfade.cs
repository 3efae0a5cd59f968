/*
 * Crossfades from the AudioManager's music source to newClip on this object's own AudioSource over
 * the action's duration, then hands the new clip back to the AudioManager. Initialize loads
 * newClip at zero volume, Trigger resets the fade and starts playback, and each UpdateTime raises
 * this source while lowering the music source by the same shared value. End passes the clip and
 * its current sample position to the AudioManager before stopping the local source. CacheState
 * stores both sources, the previous music clip and the duration for a "Crossfade" revert call.
 */
using CinemaDirector;
using UnityEngine;
using UnityEngine.Audio;
using CrossingSouls.Audio;
using CrossingSouls;
using CinemaDirector.Helpers;

[RequireComponent(typeof(AudioSource))]
[CutsceneItem ("CrossingSouls/Audio", "Music Crossfade", CutsceneItemGenre.GlobalItem)]
public class MusicCrossfade : CinemaGlobalAction, IRevertable {
    public AudioClip newClip;
    [SerializeField]
    private RevertMode editorRevertMode;
    [SerializeField]
    private RevertMode runtimeRevertMode;

    private AudioSource _audioSource;
    private float _timer;
    private float _step;

    void Awake() {
        _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
    }

    public override void Initialize() {
        _audioSource.volume = 0;
        _audioSource.clip = newClip;
    }

    public override void Trigger() {
        _timer = 0;
        // Fade rate per second: with a duration of 2, the volume rises by 0.5 each second of
        // cutscene time.
        _step = 1/duration;
        _audioSource.Play();
    }

    public override void UpdateTime(float time, float deltaTime) {
        // Clamp01 holds the value at 1 after the fade, so the two volumes always add up to 1.
        _timer = Mathf.Clamp01(_timer + _step*deltaTime);
        _audioSource.volume = _timer;
        AudioManager.Instance.MusicAudioSource.volume = 1 - _timer;

    }

    public override void End() {
        // Passing timeSamples lets the music continue from the sample this source had reached.
        AudioManager.Instance.ChangeMusicClip(_audioSource.clip, _audioSource.timeSamples, 1f);
        _audioSource.Stop();
    }


    #region IRevertable Implementation
    public RevertInfo[] CacheState() {
        AudioSource audioSource = AudioManager.Instance.MusicAudioSource;
        // When the music source has no clip, a new AudioClip object is stored, so the revert entry
        // never holds null.
        AudioClip lastClip = audioSource.clip ?? new AudioClip();
        return new RevertInfo[] { new RevertInfo(this, AudioManager.Instance, "Crossfade", new object[] {audioSource, _audioSource, lastClip, duration}) };
    }
    public RevertMode EditorRevertMode { get { return editorRevertMode; } set { editorRevertMode = value; } }
    public RevertMode RuntimeRevertMode { get { return runtimeRevertMode; } set { runtimeRevertMode = value; } }
    #endregion
}
