/*
 * Adds amount, from -3 to 3, to the active character's health whenever the player's interactive
 * area enters this trigger.
 */
using UnityEngine;
using CrossingSouls.Player;

[RequireComponent(typeof(BoxCollider2D))]
public class HealthChanger : MonoBehaviour
{
    [Range(-3f, 3f)]
    public float amount;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
        {
            PlayerManager.Instance.ActiveCharacter.CharacterHealth.UpdateHealth(amount);
        }
    }
}
