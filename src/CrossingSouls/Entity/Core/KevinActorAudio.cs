/*
 * Character audio component that adds nothing to the ActorAudio base behaviour.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Core
{
    public class KevinActorAudio : ActorAudio
    {
		
	}
}
