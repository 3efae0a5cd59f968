/*
 * A door-style teleport. When it is triggered and the player is allowed through, it turns the
 * active character to face enterViewDirection and pushes it that way. It then loads the
 * destination level with the configured fades and optional conversation.
 */
using CrossingSouls.Player;
using UnityEngine;

public class Teleport : TeleportObject
{
    protected override void Execute()
    {
        if (CanTelport())
        {
            // Normalizing before scaling keeps the push at movementSpeed in any direction: (1,1)
            // becomes about (0.71,0.71), so with a speed of 4 the push still has length 4.
            Vector2 enterDirectionVector = enterViewDirection.GetViewingDirectionVector().normalized * PlayerManager.Instance.ActiveCharacter.CharacterController.movementSpeed;
            // The view direction is stored before UpdateViewDirection so that the animation picks
            // up the new facing.
            PlayerManager.Instance.ActiveCharacter.Parent.SetLastViewDirection(enterViewDirection);
            PlayerManager.Instance.ActiveCharacter.CharacterAnimation.UpdateViewDirection();
            PlayerManager.Instance.ActiveCharacter.Parent.CSRigidbody.SetVelocity(enterDirectionVector, 0.3f);
            GameManager.SceneController.LoadLevelByID(teleportInfo.teleportDestination, teleportInfo.onlySceneName, false, fadeInTime, fadeOutTime, conversation: conversation);
        }
    }

    /// <summary>
    /// Allowed only while the game is Playing, the collider matches tag "Player" and layer
    /// "InteractiveArea", the active character is alive, and its controller is Grounded, InAir or
    /// Evade.
    /// </summary>
    private bool CanTelport()
    {
        return GameManager.State == GameManager.States.Playing
               && _collider2D.CompareTagAndLayer("Player", "InteractiveArea")
               && PlayerManager.IsActiveCharacterFromAlive()
               && (PlayerManager.Instance.ActiveCharacter.CharacterController.State == CSCharacterController.States.Grounded
                   || PlayerManager.Instance.ActiveCharacter.CharacterController.State == CSCharacterController.States.InAir
                   || PlayerManager.Instance.ActiveCharacter.CharacterController.State == CSCharacterController.States.Evade);
    }
}
