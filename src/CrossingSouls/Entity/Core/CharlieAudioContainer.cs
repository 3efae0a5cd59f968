/*
 * Asset that adds whip aim and release clips, a dash clip and three directional evade clips to the
 * shared character audio.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Core
{
    [CreateAssetMenu]
    public class CharlieAudioContainer : CharacterAudioContainer
    {
        [Header("Whip")]
        public AudioClip whipAniming;
        public AudioClip whipRelease;
        [Header("Dash")]
        public AudioClip dash;
        [Header("Charlie Evade")]
        public AudioClip evadeUp, evadeDown, evadeSide;
	}
}
