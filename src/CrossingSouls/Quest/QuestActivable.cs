/*
 * When activated, waits delay seconds of scaled game time and then sets the configured quest to
 * the configured state. The parameterless Disable and Restore overrides do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace CrossingSouls.Quest
{
	public class QuestActivable : HazardsV2.Activable
	{
		[QuestPopup]
		[SerializeField]private string questName;
		[SerializeField]private QuestState questState;
		public float delay= 0.5f;	

		public override void Active()
		{
			StartCoroutine(Disable(delay));
		}

		public override void Disable()
		{
		}

		public override void Restore()
		{
		}

		IEnumerator Disable(float delay)
		{
			yield return new WaitForSeconds(delay);
			QuestLog.SetQuestState(questName, questState);
		}
	}
}
