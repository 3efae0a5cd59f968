/*
 * Adds a blocking charge attack to the melee component by reusing the base class's
 * ProjectileAttack state. BlockingAttack sets the attack direction, marks the PreHit phase and
 * enters that state. ProjectileAttack_Enter swaps in the inspector-set attack info and hitbox,
 * plays the charge animation and schedules a camera shake. ProjectileAttack_LateUpdate ends the
 * attack once the animator's "Block.Walking" state has played through.
 */
using CrossingSouls.Combat;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using DG.Tweening;

namespace CrossingSouls.Player
{
    public class BigJoeMelee : CharacterMelee
    {
        #region Variables
        #region Inspector
        [HeaderAttribute("Blocking Attack Logic")]
        [SerializeField] AttackInfo blockingAttackInfo;
        /// <summary>
        /// Hitbox options that become the current hitbox while the blocking attack runs.
        /// </summary>
        [SerializeField] HitboxOptions blockingAttackHitboxOptions;
        /// <summary>
        /// Shake preset played 0.15 seconds after the blocking attack starts.
        /// </summary>
        [SerializeField] ShakePreset shakePreset;
        #endregion
        #endregion

        #region Methods
        #region Instance
        public void BlockingAttack()
        {
            // A centred stick normalizes to zero, which sends the code to the fallback below.
            _combatViewDirection = GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Vector.normalized;
            if (_combatViewDirection == Vector2.zero)

                _combatViewDirection = _characterManager.Parent.LastViewDirection;
            // The attack starts in its PreHit phase before the state change.
            _attackState = AttackStates.PreHit;
            ChangeState(States.ProjectileAttack);
        }
        #endregion

        #region Logic
        protected override void Idle_Enter()
        {
            base.Idle_Enter();
        }

        protected override void Idle_Update()
        {
            base.Idle_Update();
        }

        protected override void Aiming_Enter()
        {
            base.Aiming_Enter();
        }

        protected override void Aiming_Update()
        {
            base.Aiming_Update();
        }

        protected override void Aiming_Exit()
        {
            base.Aiming_Exit();
        }

        protected override void FirstAttack_Enter()
        {
            base.FirstAttack_Enter();
        }

        protected override void FirstAttack_Update()
        {
            base.FirstAttack_Update();
        }

        protected override void FirstAttack_LateUpdate()
        {
            base.FirstAttack_LateUpdate();
        }

        protected override void FirstAttack_Exit()
        {
            base.FirstAttack_Exit();
        }

        protected override void SecondAttack_Enter()
        {
            base.SecondAttack_Enter();
        }

        protected override void SecondAttack_Update()
        {
            base.SecondAttack_Update();
        }

        protected override void SecondAttack_LateUpdate()
        {
            base.SecondAttack_LateUpdate();
        }

        protected override void SecondAttack_Exit()
        {
            base.SecondAttack_Exit();
        }

        protected override void ThirdAttack_Enter()
        {
            base.ThirdAttack_Enter();
        }

        protected override void ThirdAttack_Update()
        {
            base.ThirdAttack_Update();
        }
        protected override void ThirdAttack_LateUpdate()
        {
            base.ThirdAttack_LateUpdate();
        }

        protected override void ThirdAttack_Exit()
        {
            base.ThirdAttack_Exit();
        }

        protected override void ProjectileAttack_Enter()
        {
            // Replaces the attack data the base ProjectileAttack would use with the blocking
            // attack's data.
            _currentAttackInfo = blockingAttackInfo;
            // Binds the attack to the player's world position and chosen direction, with the base
            // class's accept and finish callbacks.
            _currentAttackInfo.ConfigureAttack(_characterManager.Parent.PlayerWorldPosition, _combatViewDirection, OnAttackAccepted, OnAttackFinished);
            _currentHitbox = blockingAttackHitboxOptions;
            ((BigJoeAnimation)_characterManager.CharacterAnimation).BlockingCharge();
            // Waits 0.15 seconds in a coroutine, then shakes the camera with the preset.
            StartCoroutine(new WaitForSecondsWithAction(0.15f, () => GameManager.CSCamera.Shake(shakePreset)));
        }

        /// <summary>
        /// Left empty, which keeps the base class's ProjectileAttack_Update logic from running
        /// during the block.
        /// </summary>
        protected override void ProjectileAttack_Update()
        {

        }

        protected override void ProjectileAttack_LateUpdate()
        {
            if (GameManager.State == GameManager.States.Playing)
            {
                // Reads animator layer 0, the layer that holds the block states.
                AnimatorStateInfo currentAnimatorInfo = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
                if (currentAnimatorInfo.IsName("Block.Walking"))
                {
                    // Only the Block.Walking state is checked; normalizedTime reaches 1.0 when one
                    // full play has finished, and values above 1 count as well.
                    if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1) // fin de la animación al 100% de la reproducción
                        AttackEnded();
                }
            }
        }
        #endregion
        #endregion
    }
}
