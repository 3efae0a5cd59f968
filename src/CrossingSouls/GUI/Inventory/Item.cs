/*
 * Item asset holding its slot position, localization codes, icons and a stackable flag. Two items
 * are equal when both their name codes and description codes match, whatever asset they come from.
 * The hash code is built from the same two codes, so equal items hash alike.
 */
using UnityEngine;

namespace CrossingSouls.GUI.Inventory
{
    public class Item : ScriptableObject
    {
        public ItemPosition itemPosition;

        public string nameCode = string.Empty;
        public string descriptionCode = string.Empty;
        public string descriptionPopUpCode = string.Empty;

        public Sprite normalIcon;
        public Sprite portraitIcon;
        public bool stackeable;

        public override bool Equals(object obj)
        {
            var other = obj as Item;            
            // Casting to object makes this a plain reference null check, bypassing
            // UnityEngine.Object's overloaded == operator.
            if ((object)other == null)
                return false;
            return other.nameCode == nameCode && other.descriptionCode == descriptionCode;
        }

        public override int GetHashCode()
        {
            return nameCode.GetHashCode()* descriptionCode.GetHashCode() * 21;
        }

        public override string ToString()
        {
            return string.Format("[Item]\nNameCode: {0}\ndescriptionCode: {1}\nnormal: {2}\nportraitIcon: {3}\nstackeable: {4}\n",
                nameCode, descriptionCode , normalIcon.name, portraitIcon.name, stackeable);
        }
    }
}
