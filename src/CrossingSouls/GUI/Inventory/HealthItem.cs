/*
 * Restores healthToRestore to the active character, but only when current health is below total
 * health. The returned bool tells the caller whether the item was actually used.
 */
using UnityEngine;
using CrossingSouls.Player;

namespace CrossingSouls.GUI.Inventory
{	
	public class HealthItem : UsableItem 
	{
        public float healthToRestore = 2;
        private bool _usedItem = false;

        public override bool UseItem()
        {
            _usedItem = false;
            if (ItemCanBeUsed())
            {
                float currentHealth = PlayerManager.Instance.ActiveCharacter.CharacterHealth.CurrentHealth;
                float maxHealth = PlayerManager.Instance.ActiveCharacter.CharacterHealth.TotalHealth;

                // Assigns and tests in one step, so _usedItem is true only when health was below
                // the maximum. At full health nothing is restored and false is returned.
                if(_usedItem = currentHealth < maxHealth)
                { 
                    PlayerManager.Instance.ActiveCharacter.CharacterHealth.UpdateHealth(healthToRestore);
                }
            }

            return _usedItem;
        }

    }
}
