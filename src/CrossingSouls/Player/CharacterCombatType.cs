/*
 * Routes combat calls to the melee and shooting components on the child named Weapon, either of
 * which may be absent. Init must run first, and CharacterCombat calls it right after adding this
 * component. ChainAttack, PushCharacter and AttackAnimationStatus reach only the melee component,
 * while ResetCombatStatus resets both.
 */
using UnityEngine;

namespace CrossingSouls.Player
{
    public class CharacterCombatType : MonoBehaviour
    {
        private CharacterMelee _meleeCombat;
        private CharacterShooting _shootingCombat;

        ////

        public void Init()
        {
            // Both lookups search the same Weapon child; an absent component leaves its field
            // null, and every later call skips it.
            _meleeCombat = transform.Find("Weapon").GetComponent(typeof(CharacterMelee)) as CharacterMelee;
            if (_meleeCombat != null)
            {
                _meleeCombat.Init();
            }

            _shootingCombat = transform.Find("Weapon").GetComponent(typeof(CharacterShooting)) as CharacterShooting;
            if (_shootingCombat != null)
            {
                _shootingCombat.Init();
            }
        }

        private void Awake()
        {

        }

        public void ChainAttack()
        {
            if (_meleeCombat != null)
            {
                _meleeCombat.ChainAttack();
            }
        }

        public void ResetCombatStatus()
        {
            if (_meleeCombat != null)
            {
                _meleeCombat.ResetCombatStatus();
            }

            if (_shootingCombat != null)
            {
                _shootingCombat.ResetCombatStatus();
            }
        }

        public void PushCharacter()
        {
            if (_meleeCombat != null)
            {
                _meleeCombat.PushCharacter();
            }
        }

        public void AttackAnimationStatus(int frameWindowStatus, ViewingDirections attackDirection)
        {
            if (_meleeCombat != null)
            {
                _meleeCombat.AttackAnimationStatus(frameWindowStatus, attackDirection);
            }
        }

        public void BigJoeBlockingAttack()
        {
            // Acts only when melee exists and the active character is BigJoe, and then treats the
            // melee component as BigJoeMelee.
            if (_meleeCombat != null && Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterName == CharacterNames.BigJoe)
            {
                ((BigJoeMelee)_meleeCombat).BlockingAttack();
            }
        }
    }
}
