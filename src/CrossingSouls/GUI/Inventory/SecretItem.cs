/*
 * An inventory item that also carries a sprite shown full screen when its slot is submitted.
 */
using UnityEngine;

namespace CrossingSouls.GUI.Inventory
{
    public class SecretItem : Item
    {
        #region Fields

        public Sprite fullScreenSprite;

        #endregion
    }
}
