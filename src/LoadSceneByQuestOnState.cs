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

	public string GetLevelByState(string quest)
	{
		QuestState qs = QuestLog.GetQuestState(quest);
		return statesToLevel.Find(x => x.state == qs).teleportInfo.teleportDestination;
	}

	protected override void Execute()
	{
		if(_collider2D.CompareTag("Player") && GameManager.RealmManager.ActiveRealm == Realms.Living)
		{
			string goToLevel = this.GetLevelByState(quest);
			GameManager.SceneController.LoadLevel(goToLevel, false, GameManager.States.Playing);
		}
	}
}
