/*
 * Chooses the button icon set and text glyph style that match the active input device and keyboard
 * layout. The chosen icon set is published through a static property whose setter raises
 * OnActiveDeviceImageChanged, which InputImage components listen to. The glyph style is applied by
 * making crossingSoulsStyle inherit from one device style. Awake sets QWERTY keyboard icons as a
 * default, OnEnable subscribes to device and layout changes, and Start syncs both to the device
 * the input controller reports.
 */
using System;
using System.Collections.Generic;
using Candlelight.UI;
using UnityEngine;

namespace CrossingSouls
{

    public class InputImageController : MonoBehaviour
    {
        /// <summary>
        /// Every name here matches a Sprite field of InputImageObject and must keep doing so,
        /// because GetInputImage finds the sprite by the enum value's name.
        /// </summary>
        public enum InputImageType
        {
            None,

            Move,
            Pause,
            Inventory,
            UseItem,
            Interact,
            SpecialMove,
            Attack,
            Evade,
            Item1,
            Item2,
            Item3,
            LivingCharacter,
            DuatCharacter,
            Aim,
            ToogleDuat,
            Accept,
            Cancel,
            DeleteSlot,
            NextTab,
            PreviousTab,
            Scroll,
            ContinueDialogue,
            AcceptDialogueOption
        }
        
        public static event Action<InputImageObject> OnActiveDeviceImageChanged;
        
        [Header("Image Sprite Icons")]
        public InputImageObject xboxImages;
        public InputImageObject playstationImages;
        public InputImageObject desktopImages_qwerty;
        public InputImageObject desktopImages_azerty;
        
        [Header("HyperText Styles")]
        public HyperTextStyles crossingSoulsStyle;
        [Space(20)]
        public HyperTextStyles xboxStyle;
        public HyperTextStyles playstaionStyle;
        public HyperTextStyles desktopStyle_qwerty;
        public HyperTextStyles desktopStyle_azerty;
        
        private static InputImageObject _currentInputImageObject;

        public static InputImageObject CurrentInputImageObject
        {
            get => _currentInputImageObject;
            // Raises the event only when a different object is assigned, so reselecting the same
            // set triggers no redraw.
            private set
            {
                if (_currentInputImageObject != value)
                {
                    _currentInputImageObject = value;
                    OnActiveDeviceImageChanged?.Invoke(_currentInputImageObject);
                }
            }
        }    

        private void OnEnable()
        {
            InputProfileController.OnActiveDeviceChanged -= OnActiveDeviceChanged;
            InputProfileController.OnActiveDeviceChanged += OnActiveDeviceChanged;
            SettingsController.OnKeyboardLayoutChanged -= OnKeyboardLayoutChanged;
            SettingsController.OnKeyboardLayoutChanged += OnKeyboardLayoutChanged;
        }

        private void Awake()
        {
            // Runs before this object's OnEnable and Start, so the QWERTY set is a placeholder
            // until Start applies the reported device.
            CurrentInputImageObject = desktopImages_qwerty;
        }

        private void Start()
        {
            OnActiveDeviceChanged(GameManager.InputDeviceController.DeviceType);
        }

        private void OnDisable()
        {
            InputProfileController.OnActiveDeviceChanged -= OnActiveDeviceChanged;
            SettingsController.OnKeyboardLayoutChanged -= OnKeyboardLayoutChanged;
        }

        public void OnKeyboardLayoutChanged(string newLayout)
        {
            // Ignores newLayout and reads the layout from the settings, so the setting must be
            // updated before the event is raised.
            UpdateHyperTextStyle(GameManager.InputDeviceController.DeviceType);
            UpdateInputDeviceImageObject(GameManager.InputDeviceController.DeviceType);
        }

        private void OnActiveDeviceChanged(InputProfileController.DeviceTypeEnum newDeviceType)
        {
            UpdateHyperTextStyle(newDeviceType);
            UpdateInputDeviceImageObject(newDeviceType);
        }

        private void UpdateInputDeviceImageObject(InputProfileController.DeviceTypeEnum newDeviceType)
        {
            switch (newDeviceType)
            {
                case InputProfileController.DeviceTypeEnum.KeyboardMouse:
                    // Any layout string other than exactly "AZERTY" falls back to the QWERTY
                    // icons.
                    CurrentInputImageObject = GameManager.SettingsController.KeyboardLayout == "AZERTY" ? desktopImages_azerty : desktopImages_qwerty;
                    break;
                case InputProfileController.DeviceTypeEnum.PlayStation:
                    CurrentInputImageObject = playstationImages;
                    break;
                case InputProfileController.DeviceTypeEnum.Xbox:
                    CurrentInputImageObject = xboxImages;
                    break;
            }
        }

        private void UpdateHyperTextStyle(InputProfileController.DeviceTypeEnum current)
        {
            if (current == InputProfileController.DeviceTypeEnum.Xbox)
            {
                // Sets the inherited styles to a single device style, so the previous device's
                // style is replaced rather than added to.
                crossingSoulsStyle.SetInheritedStyles(new[] {xboxStyle});
            }
            else if (current == InputProfileController.DeviceTypeEnum.PlayStation)
            {
                crossingSoulsStyle.SetInheritedStyles(new[] {playstaionStyle});
            }
            else if (current == InputProfileController.DeviceTypeEnum.KeyboardMouse)
            {
                crossingSoulsStyle.SetInheritedStyles(new[] {GameManager.SettingsController.KeyboardLayout == "AZERTY" ? desktopStyle_azerty :desktopStyle_qwerty});
            }
        }
        
        private void SwapAcceptAndCancelButtons(InputImageObject inputImageObject)
        {
            // Mutates the asset in place: Accept and both dialogue sprites take the cancel sprite,
            // and Cancel takes the old accept sprite. Calling it again restores Accept and Cancel,
            // but both dialogue sprites become the original accept sprite.
            var confirm = inputImageObject.Accept;
            var cancel = inputImageObject.Cancel;
            
            inputImageObject.Accept = cancel;
            inputImageObject.ContinueDialogue = cancel;
            inputImageObject.AcceptDialogueOption = cancel;
            inputImageObject.Cancel = confirm;
        }

        private void SwapAcceptAndCancelButtons(HyperTextStyles hyperTextStyles)
        {
            // Reads the current quad styles, then rebuilds them with the accept and cancel class
            // names traded while each quad keeps its sprite. As a result, markup using the accept
            // class draws the former cancel sprite.
            var quads = new List<HyperTextStyles.Quad>();
            hyperTextStyles.GetQuadStyles(quads);

            var newQuads = new List<HyperTextStyles.Quad>();
            
            foreach (var quad in quads)
            {
                if (quad.ClassName == "accept")
                {
                    newQuads.Add(new HyperTextStyles.Quad(quad.Sprite, "cancel", quad.SizeScalar, quad.VerticalOffset, quad.ShouldRespectColorization, quad.LinkId, quad.LinkClassName));
                }
                else if (quad.ClassName == "cancel")
                {
                    newQuads.Add(new HyperTextStyles.Quad(quad.Sprite, "accept", quad.SizeScalar, quad.VerticalOffset, quad.ShouldRespectColorization, quad.LinkId, quad.LinkClassName));
                }
                else
                {
                    // Quads with any other class name pass through unchanged.
                    newQuads.Add(quad);
                }
            }

            // The whole rebuilt list is written back in one call, replacing the old quad styles.
            hyperTextStyles.SetQuadStyles(newQuads);
        }
    }
}
