/*
 * Maps a quest identifier to the diary slot whose DiaryItem carries it and activates that slot,
 * hooking its selection to the tab's alert check.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CrossingSouls.GUI.Inventory
{
    public sealed class DiaryTab : Tab
    {
        #region Main Methods

        /// <summary>
        /// Returns false when no slot matches or the matching slot is already active. On success
        /// OnSlotSelected is attached, so selecting the entry can clear the tab alert.
        /// </summary>
        public bool AddDiary(string questNameID)
        {
            bool beenAdded = false;
            int index = GetIndexOf(questNameID);
            if (index == -1) return beenAdded;
            
            if (index >= 0 && index < slots.Length)
            {
                DiarySlot slot = slots[index] as DiarySlot;

                if (slot != null)
                {
                    if (beenAdded = slot.AddDiaryEntry())
                    {
                        slot.OnSelectAction = OnSlotSelected;
                    }
                }
            }

            return beenAdded;
        }

        /// <summary>
        /// Array.FindIndex returns the first matching slot index, or -1 when none matches. Slots
        /// without a DiaryItem never match.
        /// </summary>
        public int GetIndexOf(string questNameID)
        {
            return Array.FindIndex(slots, x =>
            {
                var slot = x as DiarySlot;
                var item = slot.diaryItem as DiaryItem;

                if (item == null) return false;

                return item.questNameID == questNameID;
            });
        }
        #endregion
    }
}
