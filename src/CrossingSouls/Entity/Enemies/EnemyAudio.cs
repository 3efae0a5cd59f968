/*
 * Sound component for enemies. Voice clips for the damage yell, death and blocking play on the
 * "SFX" source cached by the base class. The hit clip plays on a separate source on the
 * "DamageArea" child, so a yell and a hit can sound together. Each Play method does nothing if its
 * source or clip is missing.
 */
using UnityEngine;
using UnityToolbag;
using CrossingSouls.Entity.Core;

namespace CrossingSouls.Entity.Enemies
{
    public class EnemyAudio : EntityAudio
    {
        #region Attributes
        #region Public Attributes
        [Header("Custom Audio Clips")]
        [SerializeField] private AudioClip damageYellClip;
        [SerializeField] private AudioClip damageHitClip;
        [SerializeField] private AudioClip deathClip;
        #region Floor Clips
        [SerializeField] private AudioClip blockingClip;
        #endregion
        #endregion
        #region Private Attributes
        AudioSource _damageAudioSource;
        #endregion
        #endregion

        #region Unity Methods
        protected override void Awake()
        {
            base.Awake();
            // Unlike the base lookup, this one has no try/catch, so a missing "DamageArea" child
            // throws during Awake.
            _damageAudioSource = transform.Find("DamageArea").GetComponent(typeof(AudioSource)) as AudioSource;
        }
        #endregion
        #region Public Methods
        #region Clips

        public void PlayDamageYellClip()
        {
            if (_audioSource != null && damageYellClip != null)
            {
                // This replaces whatever clip the voice source holds, so a death clip that follows
                // a yell uses the same source in its place.
                _audioSource.clip = damageYellClip;
                _audioSource.Play();
            }
        }

        public void PlayDamageHitClip()
        {
            if (_damageAudioSource != null && damageHitClip != null)
            {
                _damageAudioSource.clip = damageHitClip;
                _damageAudioSource.Play();
            }
        }

        public void PlayDeathClip()
        {
            if (_audioSource != null && deathClip != null)
            {
                _audioSource.clip = deathClip;
                _audioSource.Play();
            }
        }

        public void PlayBlockingClip()
        {
            if (_audioSource != null && blockingClip != null)
            {
                _audioSource.clip = blockingClip;
                _audioSource.Play();
            }
        }
        #endregion
        #endregion
    }
}
