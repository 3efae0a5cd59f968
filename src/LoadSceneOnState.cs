/*
 * Loads the scene named in teleportInfo, with an optional loading screen and a next game state,
 * when the event selected by onState fires.
 */
using CrossingSouls.Player;
using UnityEngine;

public class LoadSceneOnState : BaseOnState
{
	public TeleportInfo teleportInfo;
	public bool loadscreen;
	public GameManager.States nextState;

	protected override void Execute()
	{
		GameManager.SceneController.LoadLevel(teleportInfo.sceneName, loadscreen, nextState);
	}
}
