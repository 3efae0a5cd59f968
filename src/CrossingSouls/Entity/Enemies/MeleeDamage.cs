/*
 * A trigger hitbox that sends its AttackInfo as a TakeDamage message up from each collider it
 * touches. A collider is hit on first contact and, when stayDOT is positive, again each time
 * stayDOT seconds of unscaled time pass while it stays inside. _targets holds the colliders
 * currently inside and _stayTimers holds their elapsed time; both are dropped on exit and cleared
 * on disable. With disableOnHit set, a hit whose AttackID is nonzero switches the hitbox off.
 */
using System.Collections.Generic;
using CrossingSouls.Combat;
using UnityEngine;

namespace CrossingSouls.Entity.Enemies
{
    [ExecuteInEditMode]
    public class MeleeDamage : MonoBehaviour
    {
        [Header("Setup")]
        [SerializeField]
        private bool disableOnHit;

        [SerializeField] private string ignoreTags;
        [SerializeField] private float stayDOT;

        [SerializeField]
        [Header("Attack Logic")]
        private AttackInfo attackInfo;

        private ObjectWorldPosition _objectWorldPosition;
        private List<Collider2D> _targets;
        private Dictionary<Collider2D, float> _stayTimers;

        private void Awake()
        {
            // The ObjectWorldPosition is looked up on this object or its parents, and
            // SendAttackInfo uses its shadow transform as the origin when aiming.
            _objectWorldPosition = GetComponentInParent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _targets = new List<Collider2D>();
            _stayTimers = new Dictionary<Collider2D, float>();
        }

        /// <summary>
        /// Clearing both collections means a collider still inside when the hitbox is re-enabled
        /// counts as new and is hit again.
        /// </summary>
        private void OnDisable()
        {
            StopAllCoroutines();
            _targets.Clear();
            _stayTimers.Clear();
        }
        
        

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Entry is handled as a stay, so first contact deals damage on the same frame.
            OnTriggerStay2D(other);
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (!_targets.Contains(other))
            {
                _targets.Add(other);
                SendAttackInfo(other);
            }

            if (stayDOT > 0)
            {
                // TryGetValue leaves the timer at 0 for a collider with no entry. With stayDOT
                // 0.5, a collider is hit on entry and again once 0.5 s of unscaled time has built
                // up, and the timer then restarts from 0.
                float targetTimer;
                _stayTimers.TryGetValue(other, out targetTimer);
                targetTimer += Time.unscaledDeltaTime;
                if (targetTimer >= stayDOT)
                {
                    SendAttackInfo(other);
                    targetTimer = 0;
                }
                _stayTimers[other] = targetTimer;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (_targets.Contains(other))
                _targets.Remove(other);
            _stayTimers.Remove(other);
        }

        private void SendAttackInfo(Collider2D other)
        {
            var shouldResetAttackDirection = false;
            // Skips colliders that have already left the trigger.
            if (!_targets.Contains(other)) return;
            // ignoreTags is one string and the check is a substring test, so a tag is skipped when
            // its text appears anywhere in it.
            if (ignoreTags.Contains(other.tag)) return;

            // A zero AttackDirection means aim at each target. The direction runs from the shadow
            // to the target's bounds centre and is set back to zero at the end, so the next target
            // gets its own direction.
            if (attackInfo.AttackDirection == Vector2.zero)
            {
                attackInfo.AttackDirection = (other.bounds.center - _objectWorldPosition.ShadowTransform.position).normalized;
                shouldResetAttackDirection = true;
            }

            attackInfo.ConfigureAttack(_objectWorldPosition, attackInfo.AttackDirection);

            other.SendMessageUpwards("TakeDamage", attackInfo, SendMessageOptions.DontRequireReceiver);

            // Only attacks with a nonzero AttackID disable the hitbox on hit.
            if (attackInfo.AttackID != 0 && disableOnHit)
            {
                (GetComponent(typeof(Collider2D)) as Collider2D).enabled = false;
                gameObject.SetActive(false);
                enabled = false;
            }

            if (shouldResetAttackDirection) attackInfo.AttackDirection = Vector2.zero;
        }
    }
}
