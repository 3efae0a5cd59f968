/*
 * An asset holding one sprite per input action for a single device or keyboard layout, looked up
 * by action type.
 */
using UnityEngine;

namespace CrossingSouls
{
    [CreateAssetMenu(fileName = "new InputImageObject", menuName = "Input/ImageObject")]
    public class InputImageObject : ScriptableObject
    {
        public Sprite None;
        public Sprite Move;
        public Sprite Pause;
        public Sprite Inventory;
        public Sprite UseItem;
        public Sprite Interact;
        public Sprite SpecialMove;
        public Sprite Attack;
        public Sprite Evade;
        public Sprite Item1;
        public Sprite Item2;
        public Sprite Item3;
        public Sprite LivingCharacter;
        public Sprite DuatCharacter;
        public Sprite Aim;
        public Sprite ToogleDuat;
        public Sprite Accept;
        public Sprite Cancel;
        public Sprite DeleteSlot;
        public Sprite NextTab;
        public Sprite PreviousTab;
        public Sprite Scroll;
        public Sprite ContinueDialogue;
        public Sprite AcceptDialogueOption;

        public Sprite GetInputImage(InputImageController.InputImageType type)
        {
            // Uses reflection to read the field named by the enum value; for example,
            // InputImageType.Accept reads the Accept field. A name with no matching field makes
            // GetField return null, and the GetValue call then throws.
            return typeof(InputImageObject).GetField(type.ToString()).GetValue(this) as Sprite;
        }
    }
}
