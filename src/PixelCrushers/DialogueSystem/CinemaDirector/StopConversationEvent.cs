/*
 * Cinema Director actor event that stops whatever conversation the Dialogue Manager is running;
 * the actor passed to Trigger is not used.
 */
using UnityEngine;
using CinemaDirector;

namespace PixelCrushers.DialogueSystem.CinemaDirector
{
    /// <summary>
    /// Provides a custom Cinema Director actor action for stopping a conversation.
    /// </summary>
    [CutsceneItem("Dialogue System", "Stop Conversation", CutsceneItemGenre.ActorItem)]
    public class StopConversationEvent : CinemaActorEvent
    {

        void Reset()
        {
            gameObject.name = "Stop Conversation";
        }

        public override void Trigger(GameObject Actor)
        {
            DialogueManager.StopConversation();
        }
    }
}
