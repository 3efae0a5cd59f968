/*
 * Drives an NPC's Animator from its controller's view direction and velocity, and turns the NPC
 * toward whoever is speaking while a bubble-style dialogue runs. Awake registers the component for
 * save data under its unique ID. It also hooks the conversation trigger's start, line, line-end
 * and end callbacks into the handlers below. The saved state is the special behaviour index and
 * the view direction, which ReadSerializationData restores.
 */
using UnityEngine;
using UnityEngine.Events;
using PixelCrushers.DialogueSystem;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls.Entity.Core;
using CrossingSouls.SaveSystem;

namespace CrossingSouls.Entity
{
    [RequireComponent(typeof(Animator))]
    [RuntimeSerializable]
    public class NPCAnimation : EntityAnimation, IRuntimeSerializable
    {
        #region Public attributes
        /// <summary>
        /// Integer sent to the Animator's SpecialBehaviour parameter in Awake and by
        /// SetSpecialBehaviour.
        /// </summary>
        public int specialBehaviour;
        public UnityEvent animationEvent;
        #endregion

        #region Private attributes
        private CSConversationTrigger _csConversationTrigger;
        private NPCController _npcController;

        #endregion

        [UniqueIdentifier]
        [SerializeField]
        private string _uniqueID;

        protected override void Awake()
        {
            SerializedManager.Add(UniqueID, this);
            base.Awake();

            this._csConversationTrigger = GetComponentInChildren(typeof(CSConversationTrigger)) as CSConversationTrigger;
            this._npcController = this.EntityController as NPCController;
            // NPCs with no conversation trigger among their children get no dialogue hooks.
            if (this._csConversationTrigger != null)
            {
                this._csConversationTrigger.OnConversationStartEvent = new System.Action<Transform>(OnConversationStart);
                this._csConversationTrigger.OnConversationLineEvent = new System.Action<Subtitle>(OnConversationLine);                
                this._csConversationTrigger.OnConversationEndEvent = new System.Action<Transform>(OnConversationEnd);
                this._csConversationTrigger.OnConversationLineEndEvent = new System.Action<Subtitle>(OnConversationLineEnd);
            }

            SetSpecialBehaviour(specialBehaviour);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            // Without an Animator controller there are no parameters to set, so the per-frame
            // updates stop here.
            if (Animator.runtimeAnimatorController == null)
            {
                return;
            }
            Animator.SetFloat("Horizontal Axis", this._npcController.ViewDirection.x);
            Animator.SetFloat("Vertical Axis", this._npcController.ViewDirection.y);
            // Any nonzero velocity counts as walking.
            Animator.SetBool("Walking", this._npcController.Velocity != Vector2.zero);
        }

        public void SetCharacterViewDirection(ViewingDirections3_4 direction)
        {
            // Each diagonal becomes a vector of signs: DownRight gives (1, -1) and UpRight gives
            // (1, 1). Any other value keeps the current direction before UpdateViewDirection
            // runs.
            switch (direction)
            {
                case ViewingDirections3_4.UpRight:
                    EntityController.ViewDirection = new Vector2(1, 1);
                    break;

                case ViewingDirections3_4.UpLeft:
                    EntityController.ViewDirection = new Vector2(-1, 1);
                    break;

                case ViewingDirections3_4.DownRight:
                    EntityController.ViewDirection = new Vector2(1, -1);
                    break;

                case ViewingDirections3_4.DownLeft:
                    EntityController.ViewDirection = new Vector2(-1, -1);
                    break;
            }
            this.UpdateViewDirection();
        }

        public void SetSpecialBehaviour(int index)
        {
            specialBehaviour = index;
            Animator.SetInteger("SpecialBehaviour", index);
        }

        public void AnimationEvent()
        {
            if (this.animationEvent != null)
            {
                this.animationEvent.Invoke();
            }
        }

		#region Auxiliar methods
		public void OnConversationStart(Transform actor)
		{
			// Every conversation handler does nothing unless the active dialogue UI is the bubble
			// UI.
			if (!(DialogueManager.DialogueUI is CSUIBubbleDialogue))
			{
				return;
			}

			// Direction from the NPC's shadow position to the actor, rounded per axis to -1, 0 or
			// 1. A normalized (0.8, -0.6) becomes (1, -1), while (0.95, 0.31) becomes (1, 0).
			var npcDirection = (Vector2)(actor.position - this._entityController.ObjectWorldPosition.ShadowTransform.position).normalized;
			UpdateFlip(new Vector2(Mathf.RoundToInt(npcDirection.x), Mathf.RoundToInt(npcDirection.y)));
		}

		public void OnConversationLine(Subtitle subtitle)
		{
			if (!(DialogueManager.DialogueUI is CSUIBubbleDialogue))
			{
				return;
			}

			// The NPC counts as the speaker if the subtitle names its interactive area or its own
			// transform. It then faces the listener and sets Talking; otherwise it faces the
			// speaker and clears Talking.
			if (InteractiveAreaTransform == subtitle.speakerInfo.transform || transform == subtitle.speakerInfo.transform)
			{
				OnConversationStart(subtitle.listenerInfo.transform);
				Animator.SetBool("Talking", true);
			}
			else
			{
				OnConversationStart(subtitle.speakerInfo.transform);
				Animator.SetBool("Talking", false);
			}
		}

		public void OnConversationLineEnd(Subtitle subtitle)
		{
			if (!(DialogueManager.DialogueUI is CSUIBubbleDialogue))
			{
				return;
			}

			Animator.SetBool("Talking", false);
		}

		public void OnConversationEnd(Transform actor)
		{
			if (!(DialogueManager.DialogueUI is CSUIBubbleDialogue))
			{
				return;
			}

			Animator.SetBool("Talking", false);
		}
		#endregion

        #region  Runtime Serializer
        public void WriteSerializationData(RuntimeSerializationInfo _info)
        {
            // These keys must match the ones read back in ReadSerializationData.
            _info.AddValue<int>("_SpecialBehaviour", specialBehaviour);
            _info.AddValue<Vector2>("_viewDirection", EntityController.ViewDirection);
        }

        public object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            SetSpecialBehaviour(_info.GetValue<int>("_SpecialBehaviour"));
            this.EntityController.ViewDirection = _info.GetValue<Vector2>("_viewDirection");
            // The sprite is flipped to the restored direction at once, and this same instance is
            // returned as the deserialized object.
            UpdateFlip(EntityController.ViewDirection);
            return this;
        }

        public string UniqueID
        {
            get
            {
                return _uniqueID;
            }
        }
        #endregion
    }
}
