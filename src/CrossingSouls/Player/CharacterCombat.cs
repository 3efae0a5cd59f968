/*
 * Tracks the character's combat phase with a MonsterLove state machine, whose per-state methods
 * are found through the State_Enter, State_Update and State_Exit naming convention; here they are
 * all empty hooks. Init also adds and initialises the CharacterCombatType that forwards attacks to
 * the weapon. It must run before the component is enabled, because OnEnable uses the cached
 * CharacterManager. Damage events and re-enabling both return the machine to Idle and reset the
 * weapon's combat status.
 */
using MonsterLove.StateMachine;
using UnityEngine;
using UnityEngine.UI;

namespace CrossingSouls.Player
{
    public class CharacterCombat : StateBehaviour
    {
        public enum States
        {
            None,
            Idle,
            Aiming,
            Attacking,
            Blocking,
        }

        public States State
        {
            get
            {
                // Casts the base machine's current state, which is valid after Awake has called
                // Initialize.
                return (States)GetState();
            }
        }

        public CharacterCombatType CombatType { get; private set; }

        ////

        protected CharacterManager _characterManager;

        protected virtual void OnCharacterDamagedHandler(CharacterNames name, float damage)
        {
            ResetCombatStatus();
        }

        ////

        public virtual void Init()
        {
            // The manager comes from the parent object, and CombatType is added to this same
            // object, which sets where it later looks for its Weapon child.
            _characterManager = transform.parent.GetComponent(typeof(CharacterManager)) as CharacterManager;
            CombatType = gameObject.AddComponent(typeof(CharacterCombatType)) as CharacterCombatType;
            CombatType.Init();
        }

        protected virtual void Awake()
        {
            // Initialize must come before ChangeState, so Idle is the first state entered.
            Initialize<States>();
            ChangeState(States.Idle);
        }

        protected virtual void OnEnable()
        {
            // Removing before adding keeps exactly one subscription across repeated enables, so
            // one hit resets combat once.
            _characterManager.CharacterDamage.OnCharacterDamaged -= OnCharacterDamagedHandler;
            _characterManager.CharacterDamage.OnCharacterDamaged += OnCharacterDamagedHandler;

            if (stateMachine.isActiveAndEnabled && State != States.Idle)
            {
                ChangeState(States.Idle);
            }

            if (CombatType != null)
            {
                CombatType.ResetCombatStatus();
            }
        }

        protected virtual void Start()
        {

        }

        protected virtual void Update()
        {

        }

        protected virtual void OnDisable()
        {
            _characterManager.CharacterDamage.OnCharacterDamaged -= OnCharacterDamagedHandler;
        }

        ////

        public virtual void ChangeState(States newState)
        {
            // Public virtual entry point that subclasses can override; the base only forwards to
            // the state machine.
            base.ChangeState(newState);
        }

        public virtual bool CharacterCanAttack()
        {
            // Attacks need all of the following: this character is the PlayerManager's active one,
            // its canAttack flag is set, it is in the Grounded state (InAir, Resting and Special
            // refuse), its health is alive, and its damage state is normal.
            return Singleton<PlayerManager>.Instance.ActiveCharacter == _characterManager && _characterManager.canAttack && _characterManager.CharacterController.State == CSCharacterController.States.Grounded && _characterManager.CharacterHealth.State == CharacterHealth.States.Alive && _characterManager.CharacterDamage.State == CharacterDamage.States.Normal;
        }

        public virtual void ChainAttack()
        {
            CombatType.ChainAttack();
        }

        public virtual void ResetCombatStatus()
        {
            // Runs on every damage event and always enters Idle before resetting the weapon.
            ChangeState(States.Idle);

            if (CombatType != null)
            {
                CombatType.ResetCombatStatus();
            }
        }

        ////

        protected virtual void Idle_Enter()
        {

        }
        protected virtual void Idle_Update()
        {

        }
        protected virtual void Idle_Exit()
        {

        }

        protected virtual void Aiming_Enter()
        {

        }
        protected virtual void Aiming_Update()
        {

        }
        protected virtual void Aiming_Exit()
        {

        }

        protected virtual void Attacking_Enter()
        {

        }
        protected virtual void Attacking_Update()
        {

        }
        protected virtual void Attacking_Exit()
        {

        }

        protected virtual void Blocking_Enter()
        {

        }
        protected virtual void Blocking_Update()
        {

        }
        protected virtual void Blocking_LateUpdate()
        {

        }
        protected virtual void Blocking_Exit()
        {

        }
    }
}
