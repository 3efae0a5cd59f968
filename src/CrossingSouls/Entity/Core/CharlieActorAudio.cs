/*
 * Plays whip-aim, whip-release and dash one-shots on the foot audio source when animation events
 * call it. It reads the clips from the character audio container cast to CharlieAudioContainer.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Core
{
    public class CharlieActorAudio : ActorAudio
    {
        #region Private Properties
        /// <summary>
        /// Because this uses "as", the property is null when the assigned container is another
        /// type, and each Play method below then fails when it reads a clip field.
        /// </summary>
        private CharlieAudioContainer _charlieAudioContainer             { get { return this.characterAudioContainer as CharlieAudioContainer; } }
        #endregion
        #region Animation Events Methods
        public void PlayWhipAimingAudioClip(AnimationEvent evnt = null)
        {
            // A direct call with no event always plays. An event plays only if its clip's blend
            // weight is above 0.5, so during a two-clip cross-fade only the dominant clip sounds.
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                footAudioSource.PlayOneShot(_charlieAudioContainer.whipAniming);
            }
        }
        public void PlayWhipReleaseAudioClip(AnimationEvent evnt = null)
        {
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                footAudioSource.PlayOneShot(_charlieAudioContainer.whipRelease);
            }
        }
        public void PlayDashAudioClip(AnimationEvent evnt = null)
        {
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                footAudioSource.PlayOneShot(_charlieAudioContainer.dash);
            }
        }
        #endregion

    }
}
