/*
 * Invokes the action of every stateActions entry whose state matches when the tracker event
 * reports a new state for this object's quest. It subscribes in both the constructor and OnEnable,
 * removing first each time so only one subscription is held. OnDisable removes the subscription.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace CrossingSouls.Quest{
	public class QuestTrackerObject : MonoBehaviour {
		[SerializeField] [QuestPopup]private string questName;
		[HideInInspector] public List<StateActionQuest> stateActions;
		public QuestTrackerObject()
		{
			QuestTrackerController.OnQuestStateChangeHandler -= OnQuestStateChange;
			QuestTrackerController.OnQuestStateChangeHandler += OnQuestStateChange;
		}
		void OnEnable(){
			QuestTrackerController.OnQuestStateChangeHandler -= OnQuestStateChange;
			QuestTrackerController.OnQuestStateChangeHandler += OnQuestStateChange;
			StartCoroutine(OnEnableCO());
		}

		void OnDisable()
		{
			QuestTrackerController.OnQuestStateChangeHandler -= OnQuestStateChange;
		}

		public virtual void Execute(){	
		}

		IEnumerator OnEnableCO()
		{
			// Waiting one frame before replaying the quest's current state lets actions for the
			// state already in effect run after enabling.
			yield return null;
			OnQuestStateChange(questName,QuestLog.GetQuestState(questName));
		}

		public void OnQuestStateChange(string title, QuestState state){
			if(title != questName) return;

			// Entries run in list order, and several entries may share the same state.
			for(int i = 0; i < stateActions.Count; i++){
				StateActionQuest stateAction = stateActions[i];
				if(stateAction.questState == state){
					stateAction.action.Invoke();
				}
			}
		}
	}
}
