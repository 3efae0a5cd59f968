/*
 * Position of an item: a tab, whose int value is used as the index into the controller's tabs
 * array, and a slot index within that tab.
 */
using System;
using UnityEngine;

namespace CrossingSouls.GUI.Inventory
{
	[Serializable]
	public struct ItemPosition 
	{
		public enum TabsEnum { Inventary, Collections, Diary, Profiles}

        [SerializeField]
        public ItemPosition.TabsEnum tab;

        [SerializeField]
        public int slotIndex;

        public ItemPosition(TabsEnum tab, int slotIndex)
        {
            this.tab = tab;
            this.slotIndex = slotIndex;
        }
    }
}
