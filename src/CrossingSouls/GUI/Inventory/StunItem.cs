/*
 * A usable item that spawns its effect only when the active character is able to use items. It
 * takes StunPrefab from the prefab pool at the character's current world position and shadow
 * level, and returns whether the effect was spawned.
 */
using UnityEngine;

using CrossingSouls.Player;

namespace CrossingSouls.GUI.Inventory
{
    public class StunItem : UsableItem
    {
        #region Fields

        public GameObject StunPrefab;

        #endregion

        #region Main Methods

        public override bool UseItem()
        {
            if (ItemCanBeUsed())
            {
                PlayerWorldPosition position = PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition;
                PrefabPoolingManager.Instance.GetPooledPrefab(StunPrefab, position.CurrentPosition, position.ShadowLevel);
                return true;
            }

            return false;
        }
        #endregion
    }
}
