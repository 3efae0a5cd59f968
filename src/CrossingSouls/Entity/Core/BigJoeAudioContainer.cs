/*
 * Asset that adds two blocking clips, a loading one and an explosion, to the shared character
 * audio fields.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Core
{
    [CreateAssetMenu]
    public class BigJoeAudioContainer : CharacterAudioContainer
    {
        [Header("Blocking")]
        public AudioClip blockingLoading;
        public AudioClip blockingExplosion;
	}
}
