/*
 * When its selected event fires with a Player-tagged collider in the Living realm, loads the level
 * mapped to the current state of a Dialogue System quest.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using CrossingSouls.Player;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class LoadSceneByQuestOnState : BaseOnState
{
	[QuestPopup]
	public string quest;
	public List<QuestStateToLevel> statesToLevel;

	public TeleportInfo GetLevelByState(string quest)
	{
		QuestState qs = QuestLog.GetQuestState(quest);
		// Uses the first entry whose state equals the quest's current state.
		return statesToLevel.Find(x => x.state == qs).teleportInfo;
	}

	protected override void Execute()
	{
		// Only the trigger messages in BaseOnState set _collider2D, so onState needs to be a
		// trigger state for this check.
		if(_collider2D.CompareTag("Player") && GameManager.RealmManager.ActiveRealm == Realms.Living)
		{
			TeleportInfo goToLevel = this.GetLevelByState(quest);
			GameManager.SceneController.LoadLevelByID(goToLevel.teleportDestination, goToLevel.onlySceneName, false);
		}
	}
}
