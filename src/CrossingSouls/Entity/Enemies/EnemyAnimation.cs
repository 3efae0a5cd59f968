/*
 * Drives an enemy's Animator from its EnemyController. Each LateUpdate sets Idle, Height and,
 * optionally, signed velocity parameters, and refreshes the sprite's facing unless the enemy is in
 * the Hit state or has no health left. AI and damage code call the public methods to set triggers
 * and bools for attacks, damage, death and facing. On disable, ResetAnimator returns the bools to
 * an idle, alive state, so a re-enabled enemy starts clean.
 */
using UnityEngine;
using UnityToolbag;

namespace CrossingSouls.Entity.Enemies
{
    public class EnemyAnimation : EntityAnimation
    {
        #region Properties
        [Header("Enemy specifics")]
        public bool upDownViewDirecction = false;
        #endregion
        #region Attributes
        #region Private
        private EnemyManager _enemyManager;
        #endregion
        #endregion

        #region Properties
        #region Getters
        /// <summary>
        /// The EnemyManager on this GameObject is looked up on first use and cached.
        /// </summary>
        public EnemyManager EnemyManager
        {
            get
            {
                if (_enemyManager == null) { _enemyManager = GetComponent(typeof(EnemyManager)) as EnemyManager; }
                return _enemyManager;
            }
        }
        #endregion
        #endregion

        protected override void LateUpdate()
        {
            // This replaces the base LateUpdate, which always refreshes facing. Here facing is
            // frozen while the Hit state plays or once health reaches zero.
            if (canFlip && EnemyCanUpdateViewDirection())
            {
                UpdateViewDirection();
            }
            // Idle is true only when velocity is exactly zero.
            Animator.SetBool("Idle", this.EnemyManager.EnemyController.Velocity == Vector2.zero);
            Animator.SetFloat("Height", this.EnemyManager.EnemyController.ObjectWorldPosition.SpriteHeight);
            // Velocity is sent only while moving, so the blend tree keeps the last direction when
            // the enemy stops. For example, after moving at (0,-2) and stopping, Vertical Velocity
            // stays -2.
            if (upDownViewDirecction && this.EnemyManager.EnemyController.Velocity != Vector2.zero)
            {
                Animator.SetFloat("Horizontal Velocity", this.EnemyManager.EnemyController.Velocity.x); // Para que la animacion horizontal considere velocidades negativas, todavia no se como verificar eso en los parametros del animador para el blend tree.
                Animator.SetFloat("Vertical Velocity", this.EnemyManager.EnemyController.Velocity.y); // Para que la animacion vertical considere velocidades negativas, todavia no se como verificar eso en los parametros del animador para el blend tree.
            }
        }

        protected override void OnDisable()
        {
            ResetAnimator();
        }

        public void Die(bool instantly = false)
        {
            // Instant Death is set before Dead, so transitions that check both see the flag in the
            // same frame.
            Animator.SetBool("Instant Death", instantly);
            Animator.SetBool("Dead", true);
        }

        /// <summary>
        /// Each diagonal sets an unnormalised (±1,±1) direction. Any other enum value leaves the
        /// direction as it was but still refreshes the flip. The EntityController getter replaces
        /// ViewDirection with the velocity direction while moving, so the new direction only holds
        /// while the enemy is stationary.
        /// </summary>
        public void SetCharacterViewDirection(ViewingDirections3_4 direction)
        {
            switch (direction)
            {
                case ViewingDirections3_4.UpRight:
                    this.EntityController.ViewDirection = new Vector2(1f, 1f);
                    break;
                case ViewingDirections3_4.UpLeft:
                    this.EntityController.ViewDirection = new Vector2(-1f, 1f);
                    break;
                case ViewingDirections3_4.DownRight:
                    this.EntityController.ViewDirection = new Vector2(1f, -1f);
                    break;
                case ViewingDirections3_4.DownLeft:
                    this.EntityController.ViewDirection = new Vector2(-1f, -1f);
                    break;
                default:
                    break;
            }
            UpdateViewDirection();
        }

        public void ToggleAttacking(bool status, int attackNumber = 0)
        {
            // The attack number is set before Attacking turns on, so the transition that fires
            // picks the right attack.
            Animator.SetInteger("Attack number", attackNumber);
            Animator.SetBool("Attacking", status);
        }

        public void Attack(string attack = "Attack")
        {
            Animator.SetTrigger(attack);
        }
        public void InterruptAttack()
        {
            Animator.SetTrigger("Interrupt Attack");
        }

        public void ResetAnimator()
        {
            // If the Animator has not been initialised yet, this returns without touching any
            // parameter.
            if (!Animator.isInitialized) { return; }
            Animator.SetBool("Idle", true);
            Animator.SetBool("Attacking", false);
            Animator.SetBool("Aggresive", false);
            Animator.SetBool("Instant Death", false);
            Animator.SetBool("Dead", false);
        }

        public void Damaged()
        {
            Animator.SetTrigger("Damage");
        }
        protected bool EnemyCanUpdateViewDirection()
        {
            // This checks only the state on layer 0. Health at or below zero also blocks facing
            // changes.
            return !Animator.GetCurrentAnimatorStateInfo(0).IsName("Hit") && this.EnemyManager.EnemyDamage.CurrentHealth > 0;
        }
    }
}
