/*
 * Shows a Duat-realm object's sprite only while the world is connected to the Duat and hides it in
 * the living realm; other objects are not affected.
 */
using UnityEngine;

using CrossingSouls.Player;

namespace CrossingSouls.Entity
{
	public class ObjectRealm : EntityRealm 
	{
		protected override void OnActiveCharacterChanged(CharacterManager newCharacter)
		{
			
		}

		protected override void OnDuatConnection()
		{
			if (realm == Realms.Duat)
			{
                this.ObjectWorldPosition.SpriteRenderer.enabled = true;
			}
		}

		protected override void OnLivingConnection()
		{
			if (realm == Realms.Duat)
			{
                this.ObjectWorldPosition.SpriteRenderer.enabled = false;
			}
		}
	}
}
