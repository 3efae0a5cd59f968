/*
 * Turns the player's active character to face the other party of the current dialogue line. It
 * also switches the animator between a talking layer and idle as lines alternate between the
 * player and others.
 */
using UnityEngine;
using CrossingSouls;
using CrossingSouls.Player;

namespace PixelCrushers.DialogueSystem
{

    public class CSPlayerEvents : MonoBehaviour
    {
        /// <summary>
        /// Taken from a parent in Awake. Its shadow position is the origin of every facing
        /// direction computed here.
        /// </summary>
        protected PlayerWorldPosition _playerOwp;

        private void Awake()
        {
            _playerOwp = GetComponentInParent(typeof(PlayerWorldPosition)) as PlayerWorldPosition;
        }

        public void OnConversationStart(Transform currentSpeaker)
        {
            Vector3 dialoguePosition = default(Vector3);

            // A null speaker, or the player itself, means the player should face the conversant.
            // If there is no conversant either, dialoguePosition stays at the zero vector.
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
                        // When the target has an ObjectWorldPosition, its shadow position is used,
                        // so the direction is measured from shadow to shadow.
                        dialoguePosition = owp.ShadowTransform.position;
                    }
                }

            }
            else
            {
                //If the current speaker is not the player use the speaker's position
                dialoguePosition = currentSpeaker.position;
                var owp = currentSpeaker.GetComponentInParent<ObjectWorldPosition>();
                if (owp != null)
                {
                    dialoguePosition = owp.ShadowTransform.position;
                }
            }

            // For example, a player shadow at (2,1,0) and a target shadow at (5,1,0) give (3,0,0),
            // which faces right.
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
                // The player is speaking, so layer 1 gets full weight and plays Talking. The
                // listener goes to the else branch of OnConversationStart unless it is null or the
                // player.
                PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.SetLayerWeight(1, 1);
                PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.Play("Talking", 1);
            }
            else
            {
                //We are the listener so look at the speaker
                OnConversationStart(subtitle.speakerInfo.transform);
                // The player is listening, so layer 1 is weighted out and Idle is set, which is
                // the same reset that OnConversationEnd uses.
                PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.SetLayerWeight(1, 0);
                PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.SetBool("Idle", true);
            }
        }

        public void OnConversationEnd(Transform actor)
        {
            PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.SetLayerWeight(1, 0);
            PlayerManager.Instance.ActiveCharacter.CharacterAnimation.Animator.SetBool("Idle", true);
        }
    }

}
