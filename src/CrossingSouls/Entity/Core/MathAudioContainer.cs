/*
 * Creatable asset type that adds no clips beyond the shared character audio fields.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Core
{
    [CreateAssetMenu]
    public class MathAudioContainer : CharacterAudioContainer
    {
		
	}
}
