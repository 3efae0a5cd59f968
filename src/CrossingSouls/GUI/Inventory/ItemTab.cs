/*
 * Routes an item into a given slot of the item tab. It dispatches on the slot's runtime type to
 * ItemSlot.AddItem or KeySlot.AddKey, and on success hooks the slot's selection to the tab's alert
 * check.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CrossingSouls.GUI.Inventory
{
    public sealed class ItemTab : Tab
    {
        #region Main Methods

        /// <summary>
        /// Returns false for an index outside slots, for a slot of any other type, or when the slot
        /// rejects the item. Slots derived from ItemSlot, such as SecretSlot, take the first
        /// branch.
        /// </summary>
        public bool AddItem(int slotIndex, Item i, int amount = 1)
        {
            bool beenAdded = false;

            if (slotIndex >= 0 && slotIndex < slots.Length)
            {

                if (slots[slotIndex] is ItemSlot)
                {
                    ItemSlot slot = slots[slotIndex] as ItemSlot;

                    if (slot != null)
                    {
                        if (beenAdded = slot.AddItem(i, amount))
                        {
                            slot.OnSelectAction = OnSlotSelected;
                        }
                    }
                }

                else if (slots[slotIndex] is KeySlot)
                {
                    KeySlot slot = slots[slotIndex] as KeySlot;

                    if (slot != null)
                    {

                        if (beenAdded = slot.AddKey(i, amount))
                        {
                            slot.OnSelectAction = OnSlotSelected;
                        }
                    }
                }
            }

            return beenAdded;
        }
        #endregion
    }
}
