/*
 * Cinema Director global event that pauses a playing cutscene, shows a conversation through a
 * chosen dialogue UI and resumes the cutscene when that conversation ends. Trigger selects the UI,
 * attaches a callback to it and starts the conversation. The callback later stops the conversation
 * and calls Cutscene.Play.
 */
using UnityEngine;
using CinemaDirector;

namespace PixelCrushers.DialogueSystem.CinemaDirector
{

    /// <summary>
    /// Provides a custom Cinema Director global action for starting a conversation.
    /// </summary>
    [CutsceneItem("CrossingSouls/Dialogue", "Start Conversation", CutsceneItemGenre.GlobalItem)]
    public class StartConversationEvent : CinemaGlobalEvent
    {

        public DialogueDatabase database;
        public string conversation;
        public Transform actor;
        public Transform npc = null;
        /// <summary>
        /// Passed to DialogueSelector.Select before DialogueManager.DialogueUI is read, so it
        /// decides which UI the callbacks attach to.
        /// </summary>
        public DialogueSelector.DialogueUIType dialogueType = DialogueSelector.DialogueUIType.Cutscene;
        public int startDialogueEntry = -1; // -1 = find START entry, like DialogueManager.StartConversation().
        public int endDialogueEntry = 999; // Skip subsequent dialogue
        private CSUIDialogue _dialogueUI = null;

        void Reset()
        {
            gameObject.name = "Start Conversation";
        }

        public override void Trigger()
        {
            // Does nothing unless the cutscene is playing, so a trigger while paused or stopped
            // starts no conversation.
            if (Cutscene.State != Cutscene.CutsceneState.Playing) return;
            Cutscene.Pause();
            var dialogueUiSelector = DialogueManager.Instance.GetComponent<DialogueSelector>();
            dialogueUiSelector.Select(dialogueType);
            _dialogueUI = DialogueManager.DialogueUI as CSUIDialogue;
            // The CSUICharlieDialogue UI resumes the cutscene on its click action. Other UIs
            // resume only when CloseOnEntry finds the end condition.
            if (_dialogueUI is CSUICharlieDialogue)
            {
                (_dialogueUI as CSUICharlieDialogue).OnClickAction = CharlieOnClick;
            }
            else
            {
                _dialogueUI.OnContinueAction = CloseOnEntry;
            }
            DialogueManager.StartConversation(conversation, actor, npc, startDialogueEntry);
        }

        private void CloseOnEntry(CSUIDialogue csUIDialogue, Subtitle subtitle)
        {
            // Ends on the entry whose id equals endDialogueEntry, or on any entry after which the
            // current state has no responses.
            if (subtitle.dialogueEntry.id == endDialogueEntry || !DialogueManager.CurrentConversationState.HasAnyResponses)
            {
                DialogueManager.StopConversation();
                Cutscene.Play();
            }
        }

        private void CharlieOnClick()
        {
            DialogueManager.StopConversation();
            Cutscene.Play();
        }
    }
}
