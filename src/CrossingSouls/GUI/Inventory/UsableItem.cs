/*
 * Base for items with an effect. Each item implements UseItem and reports success, and
 * ItemCanBeUsed gives the shared precondition on the active character.
 */
using UnityEngine;

using CrossingSouls.Player;

namespace CrossingSouls.GUI.Inventory
{
    public abstract class UsableItem : Item
    {
        #region Main Methods

        public abstract bool UseItem();
        #endregion


        #region Helper Methods

        /// <summary>
        /// True only if the character is Alive and its damage state is Normal or Damaged; any other
        /// damage state blocks use.
        /// </summary>
        protected bool ItemCanBeUsed()
        {
            CharacterManager manager = PlayerManager.Instance.ActiveCharacter;

            return
                manager.CharacterHealth.State == CharacterHealth.States.Alive &&
                (manager.CharacterDamage.State == CharacterDamage.States.Normal ||
                manager.CharacterDamage.State == CharacterDamage.States.Damaged);
        }
        #endregion
    }
}
