/*
 * Drives an actor's Animator from its controller's velocity and view direction, and turns the
 * actor toward the other party during dialogue lines. Awake looks for a conversation trigger among
 * the children and hands it four callbacks. OnEnable and then every LateUpdate copy Idle and the
 * two axis floats from the controller into the Animator. The conversation callbacks act only while
 * the active dialogue UI is a CSUIBubbleDialogue. When they act, the speaker plays "Talking" on
 * animator layer 1 and faces the listener, while the listener faces the speaker and stays idle.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace CrossingSouls.Entity
{
	public class ActorAnimation : EntityAnimation
	{
		private CSConversationTrigger _csConversationTrigger;

		protected override void OnEnable()
		{
			base.OnEnable();
			// Grounded is set once, on enable, and nothing in this class clears it.
			this.Animator.SetBool("Grounded", true);
			this.Animator.SetBool("Idle", this.EntityController.Velocity == Vector2.zero);
			this.Animator.SetFloat("HorizontalAxis", this.EntityController.ViewDirection.x);
			this.Animator.SetFloat("VerticalAxis", this.EntityController.ViewDirection.y);
		}

		protected override void Awake()
		{
			base.Awake();
			this._csConversationTrigger = GetComponentInChildren(typeof(CSConversationTrigger)) as CSConversationTrigger;
			if (this._csConversationTrigger != null)
			{
				// Plain assignment overwrites whatever callbacks the trigger already held, so this
				// component becomes the trigger's only receiver of each event.
				this._csConversationTrigger.OnConversationStartEvent = OnConversationStart;
				this._csConversationTrigger.OnConversationLineEvent = OnConversationLine;
				this._csConversationTrigger.OnConversationLineEndEvent = OnConversationLineEnd;
				this._csConversationTrigger.OnConversationEndEvent = OnConversationEnd;
			}
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();
			// Idle is true only when velocity is exactly zero, so any tiny leftover velocity shows
			// as moving.
			this.Animator.SetBool("Idle", this.EntityController.Velocity == Vector2.zero);
			this.Animator.SetFloat("HorizontalAxis", this.EntityController.ViewDirection.x);
			this.Animator.SetFloat("VerticalAxis", this.EntityController.ViewDirection.y);
		}

		public void SetCharacterViewDirection(ViewingDirections direction)
		{
			// A direction outside the four cases leaves ViewDirection unchanged, but
			// UpdateViewDirection still runs below.
			switch (direction)
			{
				case ViewingDirections.Up:
					this.EntityController.ViewDirection = Vector2.up;
					break;
				case ViewingDirections.Down:
					this.EntityController.ViewDirection = Vector2.down;
					break;
				case ViewingDirections.Left:
					this.EntityController.ViewDirection = Vector2.left;
					break;
				case ViewingDirections.Right:
					this.EntityController.ViewDirection = Vector2.right;
					break;
			}

			UpdateViewDirection();
		}

		public void OnConversationStart(Transform actor)
		{
			if (!(DialogueManager.DialogueUI is CSUIBubbleDialogue))
			{
				return;
			}
		}

		public void OnConversationLine(Subtitle subtitle)
		{
			if (!(DialogueManager.DialogueUI is CSUIBubbleDialogue))
			{
				return;
			}
			// The actor counts as talking when the speaker's transform is this actor's interactive
			// area, and it then faces the listener; otherwise it faces the speaker.
			var isTalking = (InteractiveAreaTransform == subtitle.speakerInfo.transform);
			var target = isTalking ? subtitle.listenerInfo.transform : subtitle.speakerInfo.transform;
			if (target != null)
			{
				// Direction runs from the shadow's position to the target and is normalised; a
				// target offset of (3, 4) gives (0.6, 0.8).
				this.EntityController.ViewDirection = (target.position - _entityController.ObjectWorldPosition.ShadowTransform.position).normalized;
				UpdateViewDirection();
			}

			if (isTalking)
			{
				// Layer 1 at full weight lets the Talking state show over the base layer; weight
				// zero below hides it again.
				this.Animator.SetLayerWeight(1, 1f);
				this.Animator.Play("Talking", 1);
			} else
			{
				this.Animator.SetLayerWeight(1, 0f);
				this.Animator.SetBool("Idle", true);
			}
		}

		public void OnConversationLineEnd(Subtitle subtitle)
		{
			if (!(DialogueManager.DialogueUI is CSUIBubbleDialogue))
			{
				return;
			}
			// Line end and conversation end both return the actor to the same idle, layer-1-off
			// state.
			this.Animator.SetLayerWeight(1, 0f);
			this.Animator.SetBool("Idle", true);
		}

		public void OnConversationEnd(Transform actor)
		{
			if (!(DialogueManager.DialogueUI is CSUIBubbleDialogue))
			{
				return;
			}
			this.Animator.SetLayerWeight(1, 0f);
			this.Animator.SetBool("Idle", true);
		}
	}
}
