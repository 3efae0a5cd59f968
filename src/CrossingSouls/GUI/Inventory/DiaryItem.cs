/*
 * Item that carries the quest name ID of a diary entry and adds no behaviour of its own.
 */
using CrossingSouls.Player;
using UnityEngine;

namespace CrossingSouls.GUI.Inventory
{
    public class DiaryItem : Item
    {
        public string questNameID;
    }
}
