/*
 * Shows or hides a Duat-realm actor's sprite and shadow as the world switches realm connection,
 * and toggles interactivity for the new realm.
 */
using UnityEngine;

namespace CrossingSouls.Entity
{
	public class ActorRealm : NPCRealm
	{
		private SpriteRenderer _shadow;

		// Use this for initialization
		public override void Awake()
		{
			// Needs a child named "Shadow"; without one, FindChild returns null and this line
			// throws. It does not call base.Awake.
			this._shadow = this.transform.FindChild("Shadow").GetComponent<SpriteRenderer>();
		}

		protected override void OnDuatConnection()
		{
			// Only Duat actors change visibility; actors of other realms keep their renderers as
			// they are.
			if (this.realm == Realms.Duat)
			{
				this.ObjectWorldPosition.SpriteRenderer.enabled = true;
				if (this._shadow)
				{
					this._shadow.enabled = true;
				}
			}

			this.ToggleInteractive(Realms.Duat);
		}

		protected override void OnLivingConnection()
		{
			if (this.realm == Realms.Duat)
			{
				this.ObjectWorldPosition.SpriteRenderer.enabled = false;
				if (this._shadow)
				{
					this._shadow.enabled = false;
				}
			}

			this.ToggleInteractive(Realms.Living);
		}
	}
}
