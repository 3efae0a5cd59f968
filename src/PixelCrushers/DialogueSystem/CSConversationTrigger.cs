/*
 * Starts a Dialogue System conversation from this object in one of three ways, chosen by trigger.
 * In OnUse mode, entering the zone only shows the HUD action prompt, and an interact press is
 * polled in Update and sent to OnUse. The other two ways are the active character's interactive
 * area entering the collider or leaving it. Every start path first selects the dialogue UI type,
 * then writes the active character's name into the Lua variable Character, then calls
 * TryStartConversation. The conversation callbacks at the end only forward to public delegate
 * fields, so other components can react to the start, each line and the end.
 */
using UnityEngine;
using System;
using CrossingSouls;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;
using CrossingSouls.Player;

namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// Starts a conversation when the actor/player uses (activates) this object or walks into its trigger.
    /// </summary>
    [AddComponentMenu("Dialogue System/Trigger/CrossingSouls/CS Conversation Trigger")]
    public class CSConversationTrigger : ConversationStarter, IInteractuable
    {
        /// <summary>
        /// This enumeration indicates which event triggers the Dialogue Entrance sequence.
        /// </summary>
        public enum DialogueTriggerEventEnum
        {

            /// <summary>
            /// No event triggers it.
            /// </summary>
            None,

            /// <summary>
            /// Player activates by pressing the use button.
            /// </summary>
            OnUse,

            /// <summary>
            /// Player enters into the trigger.
            /// Note: This trigger type should only be used for the Player's Dialogue Entrance;
            /// conversations cannot be triggered by NPCs.
            /// </summary>
            OnTriggerEnter,

            /// <summary>
            /// Player leaves the trigger.
            /// </summary>
            OnTriggerExit
        };

        /// <summary>
        /// Text shown in the action notification.
        /// </summary>
        public ActionText actionText;

        /// <summary>
        /// When to trigger this dialogue entrance.
        /// </summary>
        public DialogueTriggerEventEnum trigger = DialogueTriggerEventEnum.OnUse;

        /// <summary>
        /// The actor that owns this object, or another actor that will be the conversation's speaker.
        /// </summary>
        public Transform actor;

        /// <summary>
        /// Dialogue type to used for this dialogue.
        /// </summary>
        public DialogueSelector.DialogueUIType dialogueType;

        /// <summary>
        /// Found in a parent in Awake. It must exist, because Awake and OnDestroy use it without a
        /// null check.
        /// </summary>
        private ObjectWorldPosition _owp;
        private Collider2D _interactiveArea;

        public int priority { get; private set; }

        /// <summary>
        /// Field for know if actor can interact with this usable
        /// </summary>
        public bool canInteract { get; set; }

        //--- CONSTRUCTOR --------------------------------------------------------------
        #region CONSTRUCTOR

        private void Awake()
        {

            _owp = GetComponentInParent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;

            _interactiveArea = GetComponent(typeof(Collider2D)) as Collider2D;

            // Removing before adding leaves exactly one subscription of this handler, even if this
            // code runs again.
            _owp.OnTriggerDisable2D -= OnTriggerDisable2D;
            _owp.OnTriggerDisable2D += OnTriggerDisable2D;

        }

        #endregion

        //--- EVENTS --------------------------------------------------------------
        #region EVENTS

        private void OnDisable()
        {
            // The prompt is hidden only if this trigger may be showing it, and never while the
            // application is quitting.
            if (this.canInteract && !GameManager.ApplicationIsQuitting)
                HUDController.ActionNotification.HideNotification(this);
        }

        private void OnDestroy()
        {
            _owp.OnTriggerDisable2D -= OnTriggerDisable2D;
        }

        private void Update()
        {

            // The press is polled every frame. It starts a conversation only while the game is
            // Playing and the active character is Grounded, and the actor passed on is that
            // character's interactive area transform.
            if (this.canInteract)
                if (GameManager.InputDeviceController.PlayerInputProfile.Interact.WasPressed &&
                    GameManager.State == GameManager.States.Playing &&
                    PlayerManager.Instance.ActiveCharacter.CharacterController.State == CSCharacterController.States.Grounded)
                    OnUse(PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea.transform);

        }
        #endregion


        //--- METHODS --------------------------------------------------------------
        #region METHODS

        public Action<Transform> OnConversationStartEvent;
        public Action<Subtitle> OnConversationLineEvent;
        public Action<Transform> OnConversationEndEvent;
        public Action<Subtitle> OnConversationLineEndEvent;

        /// <summary>
        /// Detects proximity collider provided by the player
        /// </summary>
        /// <param name="actor">Transform of Actor</param>
        public void OnUse(Transform actor)
        {

            // Nothing happens when the component is disabled or the mode is not OnUse, so an OnUse
            // message sent to a zone-triggered object is ignored. The SendMessage call in
            // CSProximitySelector can also reach this method.
            if (enabled && trigger == DialogueTriggerEventEnum.OnUse)
            {
                SelectDialogueType();

                // The Character variable is set again on every start, because the active character
                // can differ from one start to the next.
                DialogueLua.SetVariable("Character", PlayerManager.Instance.ActiveCharacter.CharacterName.ToString());

                TryStartConversation(Tools.Select(this.actor, actor));

                // The prompt is hidden after the attempt, whether or not a conversation actually
                // started.
                HUDController.ActionNotification.HideNotification(this);
            }
        }

        private void SelectDialogueType()
        {

            DialogueManager.Instance.GetComponent<DialogueSelector>().Select(dialogueType);

        }

        #endregion

        //--- TRIGGERS --------------------------------------------------------------
        #region TRIGGERS

        public void OnTriggerEnter2D(Collider2D other)
        {

            // This passes only for the active character's own interactive area, and only while the
            // game is Playing and the character is Grounded. Other characters' areas, or jumping
            // through the zone, are ignored here.
            if (GameManager.State == GameManager.States.Playing && other.CompareTagAndLayer("Player", "InteractiveArea") &&
                PlayerManager.Instance.ActiveCharacter.CharacterController.State == CSCharacterController.States.Grounded &&
                PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
            {
                // In OnTriggerEnter mode the zone starts the conversation at once, unless one is
                // already running. Every other mode, including None and OnTriggerExit, shows the
                // interact prompt instead.
                if (trigger == DialogueTriggerEventEnum.OnTriggerEnter)
                {
                    if (enabled && !DialogueManager.IsConversationActive)
                    {
                        SelectDialogueType();

                        DialogueLua.SetVariable("Character", PlayerManager.Instance.ActiveCharacter.CharacterName.ToString());

                        TryStartConversation(Tools.Select(actor, other.transform), other.transform);
                    }

                }
                else
                    HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Interact, actionText);
            }
        }

        public void OnTriggerStay2D(Collider2D other)
        {

            // For OnUse triggers only, this reruns the enter logic on each physics step until
            // canInteract becomes true. For example, a player who entered while airborne failed
            // the Grounded check and gets the prompt once landed.
            if (!canInteract && other.CompareTagAndLayer("Player", "InteractiveArea") && trigger == DialogueTriggerEventEnum.OnUse)
                OnTriggerEnter2D(other);

        }

        public void OnTriggerExit2D(Collider2D other)
        {
            // Unlike entering, leaving has no Grounded check, so jumping out of the zone still
            // counts.
            if (GameManager.State == GameManager.States.Playing && other.CompareTagAndLayer("Player", "InteractiveArea") &&
                 PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
            {
                // OnTriggerExit mode starts the conversation on leaving. The other modes hide the
                // prompt shown on entry.
                if (trigger == DialogueTriggerEventEnum.OnTriggerExit)
                {
                    if (enabled && !DialogueManager.IsConversationActive)
                    {
                        SelectDialogueType();

                        DialogueLua.SetVariable("Character", PlayerManager.Instance.ActiveCharacter.CharacterName.ToString());

                        TryStartConversation(Tools.Select(actor, other.transform), other.transform);
                    }
                }
                else
                    HUDController.ActionNotification.HideNotification(this);
            }
        }

        private void OnTriggerDisable2D(Collider2D other)
        {

            // _owp reports a disabled collider here. The prompt is hidden only when that collider
            // is this object's own and interaction is currently possible.
            if (canInteract && other == _interactiveArea)
                HUDController.ActionNotification.HideNotification(this);

        }

        #endregion


        /// <summary>
        /// These four callbacks only forward to their delegate fields, and the null check skips the
        /// call when nothing has subscribed.
        /// </summary>
        public void OnConversationStart(Transform actor)
        {
            if (OnConversationStartEvent != null)
                OnConversationStartEvent(actor);
        }

        public void OnConversationLine(Subtitle subtitle)
        {
            if (OnConversationLineEvent != null)
                OnConversationLineEvent(subtitle);
        }

        public void OnConversationEnd(Transform actor)
        {
            if (OnConversationEndEvent != null)
                OnConversationEndEvent(actor);
        }

        public void OnConversationLineEnd(Subtitle subtitle)
        {
            if (OnConversationLineEndEvent != null)
                OnConversationLineEndEvent(subtitle);
        }
    }
}
