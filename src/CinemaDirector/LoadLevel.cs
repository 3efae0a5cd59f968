/*
 * Pauses a playing cutscene and asks the scene controller to load another level. It loads either
 * by a teleport destination ID or by scene name and next game state, passing fade times, colour, a
 * conversation name and the unityEvent's Invoke as a callback.
 */
using UnityEngine;
using CinemaDirector;
using UnityEngine.Events;

namespace CinemaDirector
{
	/// <summary>
	/// This event allows the cutscene to load another level.
	/// </summary>
	[CutsceneItemAttribute("CrossingSouls", "Teleport To Level",CutsceneItemGenre.GlobalItem)]
	public class LoadLevel : CinemaGlobalEvent
	{
		public bool useTeleportInfo;

		public TeleportInfo teleport;
		public string sceneName;
        public GameManager.States nextState;
		
		public UnityEvent unityEvent;
        [PixelCrushers.DialogueSystem.ConversationPopup(true)]
        public string conversation;


        public Color color = Color.black;

        public float fadeInTime = 1f;
        public float fadeOutTime = 1f;

		/// <summary>
		/// Load the level.
		/// </summary>
		public override void Trigger() {
			// The load is only requested while the cutscene is playing; in any other state the
			// event is ignored.
			if (Cutscene.State != Cutscene.CutsceneState.Playing) {
				return;
			}

			// Pausing first keeps the timeline from running on while the scene controller handles
			// the load.
			Cutscene.Pause();
			
			if(useTeleportInfo)
			{

	            // unityEvent must not be null, because its Invoke is bound as a delegate here and
	            // in the other branch.
	            GameManager.SceneController.LoadLevelByID(teleport.teleportDestination,teleport.onlySceneName,false, fadeInTime, fadeOutTime, unityEvent.Invoke, conversation, color);
			}
			else
			{

	            GameManager.SceneController.LoadLevel(sceneName, false, nextState, fadeInTime, fadeOutTime, unityEvent.Invoke, conversation, color);
			}
			
		}
	}
}
