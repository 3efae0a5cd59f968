/*
 * Tracks the Usables whose colliders touch the player's trigger. When interact is pressed and
 * CanTalk allows it, it sends OnUse to the current one, with this transform as the actor.
 * usablesInRange keeps every Usable in range in entry order, while _currentUsable is the one used,
 * normally the latest to enter. On exit, the current one falls back to the oldest one remaining.
 * Each Usable's ObjectWorldPosition disable event is wired to CheckTriggerExit, so a collider
 * switched off while overlapping is dropped like an exit. The conversation callbacks repeat the
 * facing and talking-animation logic of CSPlayerEvents.
 */
using UnityEngine;
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.Entity;

namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// This script goes on the player. It detects Usables in its trigger
    /// and uses the current one when the interact button is pressed.
    /// It assumes you're using proximity triggers for Usables.
    /// </summary>
    [AddComponentMenu("Dialogue System/Crossing Souls/Player/Dialogue/CS Proximity Selector")]
    public class CSProximitySelector : MonoBehaviour
    {
        /// <summary>
        /// The list of Usables currently in the trigger.
        /// </summary>
        public List<Usable> usablesInRange = new List<Usable>();

        /// <summary>
        /// Null when nothing is in range; CanTalk then refuses interaction.
        /// </summary>
        private Usable _currentUsable;
        protected PlayerWorldPosition _playerOwp;

        //--- CONSTRUCTOR --------------------------------------------------------------
        #region CONSTRUCTOR

        private void Awake()
        {
            _playerOwp = GetComponentInParent(typeof(PlayerWorldPosition)) as PlayerWorldPosition;
        }

        #endregion

        private bool CanTalk()
        {
            CharacterManager character = PlayerManager.Instance.ActiveCharacter;
            bool canTalk = true;

            // All conditions are ANDed: a Usable must be selected and no conversation running. The
            // game must also be Playing, and the active character must be Grounded, in combat
            // state Idle and Alive.
            canTalk &= _currentUsable != null;
            canTalk &= DialogueManager.IsConversationActive == false;
            canTalk &= GameManager.State == GameManager.States.Playing;
            canTalk &= character.CharacterController.State == CSCharacterController.States.Grounded;
            canTalk &= character.CharacterCombat.State == CharacterCombat.States.Idle;
            canTalk &= character.CharacterHealth.State == CharacterHealth.States.Alive;

            return canTalk;
        }

        //--- EVENTS --------------------------------------------------------------
        #region EVENTS

        private void Update()
        {
            if (GameManager.InputDeviceController.PlayerInputProfile.Interact.WasPressed)
            {
                if (CanTalk())
                {
                    // Sets the Lua Character variable to the active character's name before OnUse,
                    // so a conversation started by the Usable can read it.
                    Lua.Run("Variable[\"Character\"] = \"" + PlayerManager.Instance.ActiveCharacter.CharacterName.ToString() + "\"");
                    // With DontRequireReceiver, a Usable that has no OnUse method is skipped
                    // silently.
                    _currentUsable.gameObject.SendMessage("OnUse", transform, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        #endregion

        //--- METHODS --------------------------------------------------------------
        #region METHODS
        private void OnEnable()
        {
            // The list is emptied on both enable and disable, so no entries carry over from before
            // the component was switched off.
            usablesInRange.Clear();
        }

        private void OnDisable()
        {
            usablesInRange.Clear();
            _currentUsable = null;
        }
        #endregion

        //--- TRIGGERS --------------------------------------------------------------
        #region TRIGGERS

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Unity delivers trigger messages to disabled components, so this enabled check is
            // what actually stops the tracking.
            if (!enabled) return;
            CheckTriggerEnter(other);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (!enabled) return;
            CheckTriggerExit(other);
        }

        private void CheckTriggerEnter(Collider2D other)
        {
            Usable usable = null;

            // NPC and actor entities expose their Usable through a controller found on any parent.
            // Any other collider must carry a Usable itself.
            var entityController = other.GetComponentInParent(typeof(EntityController)) as EntityController;
            if (entityController is NPCController)
                usable = (entityController as NPCController).Usable;
            else if (entityController is ActorController)
                usable = (entityController as ActorController).Usable;
            else
                usable = other.GetComponent(typeof(Usable)) as Usable;

            // The Contains check keeps one entry per Usable when several of its colliders enter. A
            // newly entered Usable becomes current at once.
            if (usable != null && !usablesInRange.Contains(usable))
            {
                _currentUsable = usable;
                usablesInRange.Add(usable);

                // An ObjectWorldPosition must exist above the Usable. Removing before adding keeps
                // a single subscription per Usable across repeated entries.
                ObjectWorldPosition owp = usable.GetComponentInParent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;

                owp.OnTriggerDisable2D -= CheckTriggerExit;
                owp.OnTriggerDisable2D += CheckTriggerExit;
            }
        }

        private void CheckTriggerExit(Collider2D other)
        {
            Usable usable = null;

            var entityController = other.GetComponentInParent(typeof(EntityController)) as EntityController;
            if (entityController is NPCController)
                usable = (entityController as NPCController).Usable;
            else if (entityController is ActorController)
                usable = (entityController as ActorController).Usable;
            else
                usable = other.GetComponent(typeof(Usable)) as Usable;

            if (usable != null)
            {
                if (usablesInRange.Contains(usable))
                {
                    usablesInRange.Remove(usable);

                    ObjectWorldPosition owp = usable.GetComponentInParent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;

                    // Unsubscribed once the Usable leaves, so a later disable of that object no
                    // longer calls this method.
                    owp.OnTriggerDisable2D -= CheckTriggerExit;
                }
                // If the leaving Usable was current, the oldest one remaining takes over. For
                // example, A enters and then B, giving [A, B] with B current. When B leaves, A
                // becomes current, and when A leaves, current is null.
                if (_currentUsable == usable)
                {
                    Usable nextusable = null;
                    if (usablesInRange.Count > 0)
                    {
                        nextusable = usablesInRange[0];
                    }
                    _currentUsable = nextusable;
                }
            }
        }

        #endregion

        //--- METHODS --------------------------------------------------------------
        #region METHODS

        public void OnConversationStart(Transform currentSpeaker)
        {
            // Same facing logic as CSPlayerEvents.OnConversationStart: face the conversant when
            // the speaker is the player or null, otherwise face the speaker, using shadow
            // positions where available.
            Vector3 dialoguePosition = default(Vector3);

            if (currentSpeaker == this.transform || currentSpeaker == null)
            {
                //First line is player so make the player look at the speaker using the conversation actor position
                Transform conversant = DialogueManager.CurrentConversant;
                if (conversant != null)
                {
                    dialoguePosition = conversant.position;
                    var owp = conversant.GetComponentInParent<ObjectWorldPosition>();
                    if (owp != null)
                    {
                        dialoguePosition = owp.ShadowTransform.position;
                    }
                }

            }
            else
            {
                //If the current speaker is not the player use the speaker's position
                dialoguePosition = currentSpeaker.position;
                var owp = currentSpeaker.GetComponentInParent<ObjectWorldPosition>();
                if(owp != null)
                {
                    dialoguePosition = owp.ShadowTransform.position;
                }
            }

            Vector3 targetDir = dialoguePosition - _playerOwp.ShadowTransform.position;

            PlayerManager.Instance.ActiveCharacter.Parent.SetLastViewDirection(targetDir);
            PlayerManager.Instance.ActiveCharacter.CharacterAnimation.UpdateViewDirection();
        }

        public void OnConversationLine(Subtitle subtitle)
        {
            //Look at converant if we are the current speaker
            if (transform == subtitle.speakerInfo.transform)
            {
                //We are speaking so look at the listener as the current speaker
                OnConversationStart(subtitle.listenerInfo.transform);
                // As in CSPlayerEvents, layer 1 plays Talking while the player speaks, and is
                // weighted out with Idle set while the player listens.
                PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.SetLayerWeight(1, 1);
                PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.Play("Talking", 1);
            }
            else
            {
                //We are the listener so look at the speaker
                OnConversationStart(subtitle.speakerInfo.transform);
                PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.SetLayerWeight(1, 0);
                PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.SetBool("Idle", true);
            }
        }

        public void OnConversationEnd(Transform actor)
        {
            // Returns the animator to the listening state when the conversation ends.
            PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.SetLayerWeight(1, 0);
            PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.SetBool("Idle", true);
        }
        #endregion
    }
}
