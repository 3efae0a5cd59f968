/*
 * Subclasses EntityAudio without adding anything, so it behaves exactly as its base.
 */
using UnityEngine;
using CrossingSouls.Entity.Core;

namespace CrossingSouls.Entity
{
    public class NPCAudio : EntityAudio 
	{
	}
}
