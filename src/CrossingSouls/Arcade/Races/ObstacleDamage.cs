/*
 * Hurts the arcade player on contact. When the player's damage area enters this trigger, it plays
 * the obstacle's hit animation, shakes the main camera, and sends damage and a slowdown up the
 * player's hierarchy.
 */
using CrossingSouls.Player;
using DG.Tweening;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CrossingSouls.Arcade.Races
{
    public class ObstacleDamage : MonoBehaviour
    {
        [SerializeField]
        float damage;

        private Animator _animator;

        private void Awake()
        {
            // GetComponentInParent checks this object before its parents, so the Animator may sit
            // on either, or be absent.
            _animator = GetComponentInParent(typeof(Animator)) as Animator;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (Utils.CompareTagAndLayer(other, "ArcadePlayer", "DamageArea"))
            {
                if (_animator)
                {
                    _animator.SetTrigger("Hit");
                }

                Camera.main.DOShakePosition(0.5f, 0.5f, 30, 90f);
                // SendMessageUpwards calls the method on the collider's object and on each
                // ancestor.
                other.SendMessageUpwards("TakeDamage", damage);
                other.SendMessageUpwards("Deccel");
            }
        }

        public enum ArcadeObstacleStatus
        {
            Disabled = 0,
            Selected,
            Default
        }
    }
}
