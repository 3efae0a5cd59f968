/*
 * Asset that adds a left/right climbing footstep set and a climb-finish clip to the shared
 * character audio.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Core
{
    [CreateAssetMenu]
    public class ChrisAudioContainer : CharacterAudioContainer
    {
        [Header("Climbing")]
        public Footstep climbing;
        public AudioClip climbingEnd;
    }
}
