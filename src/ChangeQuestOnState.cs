/*
 * Execute writes the configured questState for questName into the Dialogue System quest log.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class ChangeQuestOnState : BaseOnState {

	[QuestPopup]
	public string questName;
	public QuestState questState;

	protected override void Execute() {
		QuestLog.SetQuestState(questName, questState); 
	}
}
