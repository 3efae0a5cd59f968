/*
 * Relays quest changes through a static event. OnQuestStateChange looks up the title's current
 * state and raises the event with it, and UpdateQuestState ignores null or empty quest names.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace CrossingSouls.Quest
{
public class QuestTrackerController : MonoBehaviour {
	public delegate void OnQuestStateChangeDelegate(string title, QuestState newState);
	public static event OnQuestStateChangeDelegate OnQuestStateChangeHandler;

	public void OnQuestStateChange(string title){
		if(OnQuestStateChangeHandler != null) OnQuestStateChangeHandler(title, QuestLog.GetQuestState(title));
	}

	public static void UpdateQuestState(string questName, QuestState state) {
		if(!string.IsNullOrEmpty(questName))
			QuestLog.SetQuestState(questName, state);
	}
}
}
