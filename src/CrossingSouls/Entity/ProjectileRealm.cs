/*
 * Gives Duat-realm projectiles their spirit-world look: the particle material's IsDuat flag and
 * the shadow renderer are on only while the world is connected to the Duat.
 */
using UnityEngine;
    
using CrossingSouls.Player;

namespace CrossingSouls.Entity
{
	public class ProjectileRealm : EntityRealm 
	{
		public Material Material
        {
            get
            {
                if (this._material == null)
                {
                    // Reads the ParticleSystemRenderer on the child named Sprite once and caches
                    // its material instance for later flag changes.
                    _material = (transform.FindChild("Sprite").GetComponent(typeof(ParticleSystemRenderer)) as ParticleSystemRenderer).material;
                }
                return _material;
            }
        }

        private Material _material;

		protected override void OnActiveCharacterChanged(CharacterManager newCharacter)
		{
		}

		protected override void OnDuatConnection()
		{
			if (realm == Realms.Duat)
			{
                Material.SetFloat("IsDuat", 1);
                this.ObjectWorldPosition.ShadowRenderer.enabled = true;
			}
		}

		protected override void OnLivingConnection()
		{
			if (realm == Realms.Duat)
			{
                Material.SetFloat("IsDuat", 0);
                this.ObjectWorldPosition.ShadowRenderer.enabled = false;
			}
		}
	}
}
