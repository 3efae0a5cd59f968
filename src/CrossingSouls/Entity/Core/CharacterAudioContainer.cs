/*
 * Abstract asset type holding the clips every playable character shares. It links to a general
 * audio asset and has arrays for damage, death, health-recovery, yield, evade and three attack
 * sets, plus single clips for exhaustion and idle. Subclass assets add their own per-character
 * fields on top.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Core
{
    public abstract class CharacterAudioContainer : ScriptableObject
    {
        #region Attributes
        #region Audio Containers
        #endregion
        #region Audio Clips
        [Header("General Audio Container")]
        public GeneralAudioContainer generalAudio;
        [Header("Health Audio Clips")]
        public AudioClip[] damageClips;
        public AudioClip[] deathClips;
        public AudioClip[] healthRecoveredClips;
        [Header("Combat Audio Clips")]
        public AudioClip[] yieldAttackClips;
        public AudioClip[] evadeClips;
        public AudioClip[] attack1Clips, attack2Clips, attack3Clips;
        [Header("Exhausted Audio Clips")]
        public AudioClip exhausted;
        [Header("Misc Audio Clips")]
        public AudioClip idleClips;
        #endregion
        #endregion
    }
}
