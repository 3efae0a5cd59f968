/*
 * Plays Charlie's whip, dash and evade sounds as one-shots on the foot audio source, taking clips
 * from the shared container cast to CharlieAudioContainer. Each method can be called directly,
 * which always plays, or as an animation event, which plays only when the firing clip's blend
 * weight is above 0.5. During a crossfade, only the clip with the larger share triggers the sound.
 */
using CrossingSouls.Entity.Core;
using UnityEngine;

namespace CrossingSouls.Player
{
    public class CharlieAudio : CharacterAudio
    {
        /// <summary>
        /// Cast again on every read rather than cached, so it follows any change to
        /// characterAudioContainer.
        /// </summary>
        private CharlieAudioContainer _charlieAudioContainer
        {
            get
            {
                return characterAudioContainer as CharlieAudioContainer;
            }
        }

        public void PlayWhipAimingAudioClip(AnimationEvent evnt = null)
        {
            // Exactly 0.5 does not pass: with two clips blended half and half, neither plays the
            // sound.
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

        public void PlayEvadeUpAudioClip(AnimationEvent evnt = null)
        {
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                footAudioSource.PlayOneShot(_charlieAudioContainer.evadeUp);
            }
        }

        public void PlayEvadeDownAudioClip(AnimationEvent evnt = null)
        {
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                footAudioSource.PlayOneShot(_charlieAudioContainer.evadeDown);
            }
        }

        public void PlayEvadeSideAudioClip(AnimationEvent evnt = null)
        {
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                footAudioSource.PlayOneShot(_charlieAudioContainer.evadeSide);
            }
        }
    }
}
