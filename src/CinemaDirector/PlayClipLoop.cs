/*
 * Plays clip on this object's AudioSource for the action's length, fading up from silence and
 * fading down over the last fadeOut seconds, then stops it in End. Awake records the source's
 * starting volume as the ceiling for both fades. Initialize silences the source and assigns the
 * clip. Trigger resets both fade timers and starts playback.
 */
using CinemaDirector;
using UnityEngine;
using UnityEngine.Audio;
using CinemaDirector.Helpers;

namespace CinemaDirector
{
    [RequireComponent(typeof(AudioSource))]
    [CutsceneItem ("CrossingSouls/Audio", "Play Clip Loop", CutsceneItemGenre.GlobalItem)]
    public class PlayClipLoop : CinemaGlobalAction{

        public AudioClip clip;
        public float fadeIn = 0.25f;
        public float fadeOut = 0.25f;

        private AudioSource _audioSource;
        private float _fadeInTimer;
        private float _fadeInStep;
        private float _fadeOutTimer;
        private float _fadeOutStep;
        /// <summary>
        /// Read in Awake, before Initialize sets the volume to 0, so it keeps the volume set on the
        /// component.
        /// </summary>
        private float _volumen;

        void Awake(){
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
            _volumen = _audioSource.volume;
        }

        public override void Initialize()
        {
            _audioSource.volume = 0;
            _audioSource.clip = clip;
        }

        public override void Trigger() {
            _fadeInTimer = _fadeOutTimer = 0f;
            // The step is 1/fadeIn, but the value is clamped at _volumen, so the fade-in reaches
            // the ceiling sooner: with a volume of 0.5 and a fadeIn of 0.25, the step is 4 per
            // second and the ceiling is reached after 0.125 s.
            _fadeInStep = 1 / fadeIn;
            _fadeOutStep = 1 / fadeOut;
            _audioSource.Play();
        }

        public override void UpdateTime(float time, float deltaTime) {
            // Keeps fading in after fadeIn seconds have passed, until the ceiling is reached.
            if (time <= fadeIn || _fadeInTimer < _volumen)
            {
                _fadeInTimer = Mathf.Clamp(_fadeInTimer + _fadeInStep * deltaTime, 0, _volumen);
                _audioSource.volume = _fadeInTimer;
            }
            // Runs after the fade-in block, so in the last fadeOut seconds it overrides the
            // volume: with a duration of 5 and a fadeOut of 0.25, it starts at 4.75 s.
            if (time >= duration - fadeOut)
            {
                _fadeOutTimer = Mathf.Clamp(_fadeOutTimer + _fadeOutStep * deltaTime, 0, _volumen);
                _audioSource.volume = _volumen - _fadeOutTimer;
            }
        }

        public override void End() {
            _audioSource.Stop();
        }

    }
}
