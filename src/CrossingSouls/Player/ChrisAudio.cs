/*
 * Plays climbing foot sounds from animation events on the foot audio source. An event counts only
 * if its clip's blend weight is above 0.5, while a direct call with no event always plays.
 */
using CrossingSouls.Entity.Core;
using CrossingSouls.Player;
using UnityEngine;
namespace CrossingSouls.Player
{
    public class ChrisAudio : CharacterAudio
    {
        private ChrisAudioContainer _chrisAudioContainer => characterAudioContainer as ChrisAudioContainer;

        public void PlayClimbingAudioClip(AnimationEvent evnt = null)
        {
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                // An intParameter of 1 picks a right-foot clip; any other value, or no event at
                // all, picks a left-foot clip.
                footAudioSource.PlayOneShot(evnt == null || evnt.intParameter != 1 ? GetRandomClip(_chrisAudioContainer.climbing.leftFeet) : GetRandomClip(_chrisAudioContainer.climbing.rightFeet));
            }
        }

        public void PlayEndClimbingAudioClip(AnimationEvent evnt = null)
        {
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                footAudioSource.PlayOneShot(_chrisAudioContainer.climbingEnd);
            }
        }
    }
}
