/*
 * Actor-specific effects component that adds nothing to EntityFXs.
 */
using UnityEngine;

namespace CrossingSouls.Entity
{
	public class ActorFXs : EntityFXs
	{}
}
