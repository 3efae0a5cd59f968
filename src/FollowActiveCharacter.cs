/*
 * Moves this transform onto the active character's parent transform every frame while the game is
 * Playing. The target comes from PlayerManager's change event, or from PlayerManager.Instance when
 * none is set yet.
 */
using CrossingSouls.Player;
using UnityEngine;

public class FollowActiveCharacter : MonoBehaviour
{
	private Transform activePlayer;

	private void OnEnable()
	{
		// Removing before adding leaves a single subscription even if OnEnable runs again without
		// OnDisable.
		PlayerManager.OnActiveCharacterChanged -= PlayerManager_OnActiveCharacterChanged;
		PlayerManager.OnActiveCharacterChanged += PlayerManager_OnActiveCharacterChanged;
	}

	private void OnDisable()
	{
		PlayerManager.OnActiveCharacterChanged -= PlayerManager_OnActiveCharacterChanged;
	}

	private void PlayerManager_OnActiveCharacterChanged(CharacterManager newCharacter)
	{
		if (activePlayer != newCharacter.Parent.transform)
		{
			activePlayer = newCharacter.Parent.transform;
		}
	}

	private void Update()
	{
		if (GameManager.State == GameManager.States.Playing)
		{
			if (activePlayer)
			{
				transform.position = activePlayer.position;
			}
			else
			{
				activePlayer = PlayerManager.Instance.ActiveCharacter.Parent.transform;
				transform.position = activePlayer.position;
			}
		}
	}
}
