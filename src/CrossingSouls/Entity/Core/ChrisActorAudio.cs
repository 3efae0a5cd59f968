/*
 * Plays climbing footsteps and a climb-finish clip as one-shots on the foot audio source, driven
 * by animation events. It reads the clips from the container cast to ChrisAudioContainer.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Core
{
    public class ChrisActorAudio : ActorAudio
    {
        #region Private Properties
        private ChrisAudioContainer _chrisAudioContainer             { get { return this.characterAudioContainer as ChrisAudioContainer; } }
        #endregion
        #region Animation Events Methods
        public void PlayClimbingAudioClip(AnimationEvent evnt = null)
        {
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                // An event whose int parameter is 1 picks a right-foot clip through GetRandomClip.
                // Any other value, or a direct call with no event, picks a left-foot clip.
                footAudioSource.PlayOneShot((evnt == null || evnt.intParameter != 1) ?
                    GetRandomClip(_chrisAudioContainer.climbing.leftFeet) : GetRandomClip(_chrisAudioContainer.climbing.rightFeet)
                );
            }
        }
        public void PlayEndClimbingAudioClip(AnimationEvent evnt = null)
        {
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                footAudioSource.PlayOneShot(_chrisAudioContainer.climbingEnd);
            }
        }
        #endregion

    }
}
