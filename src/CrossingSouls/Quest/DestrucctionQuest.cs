/*
 * Counts QuestObjective destructions reported for one quest. Once the count reaches max while the
 * quest is Active, it sets the quest to Success after a real-time delay. OnEnable subscribes only
 * to the objectives that are active at that moment.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;

namespace CrossingSouls.Quest{
[AddComponentMenu("CrossingSouls/Quest/Destrucction Quest Controller")]
	public class DestrucctionQuest: MonoBehaviour {
		[QuestPopup]
		public string questName;
		public float min = 0;
		public float increment = 1;
		public float max = 20f;
		public float delay = 2f;

		private float _objectivesKilled;
		private bool _successPending;

		void OnEnable(){
			_successPending = false;
			List<QuestObjective> objectives = new List<QuestObjective>((FindObjectsOfType(typeof(QuestObjective)) as QuestObjective[]));
			objectives.ForEach((e) => {
				e.UpdateQuest -= increase;
				e.UpdateQuest += increase;			});
		}

		public void increase(string questName) {
			if(this.questName != questName)
				return;

			// With min 0, increment 1 and max 20, the twentieth matching event reaches 20, and
			// later events stay clamped at 20.
			_objectivesKilled = Mathf.Clamp(_objectivesKilled + increment, min, max);

			if(_objectivesKilled >= max && !_successPending && QuestLog.GetQuestState(questName) == QuestState.Active) {

				// The flag keeps later events from queuing a second delayed Success.
				_successPending = true;
				StartCoroutine (
                    new WaitForSecondsRealtimeWithAction (delay, () =>{
				            QuestLog.SetQuestState(questName, QuestState.Success);
				    })
            	);
			}
		}
	}
}
