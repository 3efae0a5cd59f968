/*
 * Actor-level controller that holds a walk speed and gives lazily cached access to the Usable in
 * its children and the ActorAnimation on its own object.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using DG.Tweening;
using CrossingSouls.Entity;

namespace CrossingSouls.Entity
{
	public class ActorController : EntityController
	{
		public float speed = 4.5f;

		private Usable _usable;
		private ActorAnimation _actorAnimation;

		public Usable Usable
		{
			get
			{
				// The cache is retried on each access while it is still null, so a component added
				// later is still found.
				if (this._usable == null)
				{
					this._usable = this.GetComponentInChildren(typeof(Usable)) as Usable;
				}
				return this._usable;
			}
		}

		public ActorAnimation ActorAnimation
		{
			get
			{
				if (this._actorAnimation == null)
				{
					this._actorAnimation = this.GetComponent(typeof(ActorAnimation)) as ActorAnimation;
				}
				return this._actorAnimation;
			}
		}

		public void PushCharacter(AnimationEvent evnt)
		{}

		public void AttackAnimationStatus(AnimationEvent evnt)
		{}
	}
}
