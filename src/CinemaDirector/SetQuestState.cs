/*
 * Marks a Dialogue System quest with the chosen state through QuestTrackerController, only while
 * the cutscene is really playing, not during preview.
 */
using CrossingSouls.Quest;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace CinemaDirector
{
	[CutsceneItem("CrossingSouls/Quests", "Set Quest State", CutsceneItemGenre.GlobalItem)]
	public class SetQuestState : CinemaGlobalEvent
	{
		[QuestPopup(true)]
		public string questName;

		public QuestState questState;

		public override void Trigger()
		{
			if (Cutscene.State != Cutscene.CutsceneState.Playing)
			{
				return;
			}
			
			QuestTrackerController.UpdateQuestState(questName, questState);
		}
	}
}
