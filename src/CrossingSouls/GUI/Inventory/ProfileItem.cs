/*
 * Item that carries an integer database ID for a profile entry.
 */
using UnityEngine;

namespace CrossingSouls.GUI.Inventory
{
    public class ProfileItem : Item
    {
        public int databaseID;
    }
}
