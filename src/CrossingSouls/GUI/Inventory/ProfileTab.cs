/*
 * Finds the profile slot whose ProfileItem has a given database ID and activates it, hooking its
 * selection to the tab's alert check.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CrossingSouls.GUI.Inventory
{
    public sealed class ProfileTab : Tab
    {
        #region Main Methods

        /// <summary>
        /// Returns false when no slot matches or the matching profile is already active.
        /// </summary>
        public bool AddProfile(double ID)
        {
            bool beenAdded = false;
            int index = GetIndexOf(ID);
            if (index == -1) return beenAdded;
            
            if (index >= 0 && index < slots.Length)
            {
                ProfileSlot slot = slots[index] as ProfileSlot;

                if (slot != null)
                {
                    if (beenAdded = slot.AddProfile())
                    {
                        slot.OnSelectAction = OnSlotSelected;
                    }
                }
            }

            return beenAdded;
        }

        /// <summary>
        /// Matches by exact equality of databaseID with ID and returns the first matching index.
        /// Slots without a ProfileItem never match, and -1 means no match.
        /// </summary>
        public int GetIndexOf(double ID)
        {
            return Array.FindIndex(slots, x =>
            {
                var slot = x as ProfileSlot;
                var item = slot.profileItem as ProfileItem;
                return item != null && item.databaseID == ID;
            });
        }
        #endregion
    }
}
