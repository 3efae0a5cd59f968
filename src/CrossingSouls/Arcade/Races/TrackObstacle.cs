/*
 * Slows the player on a slick patch: when the player's damage area enters the trigger, it sends
 * Oil and Deccel2 up the player's hierarchy without dealing damage.
 */
using UnityEngine;

namespace CrossingSouls.Arcade.Races
{
    public class TrackObstacle : MonoBehaviour
    {
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (Utils.CompareTagAndLayer(other, "ArcadePlayer", "DamageArea"))
            {
                other.SendMessageUpwards("Oil");
                other.SendMessageUpwards("Deccel2");
            }
        }
    }
}
