/*
 * Owns the game's input profiles, keeps one of them attached at a time, and tracks which kind of
 * device gave the last input. Attach methods build a fresh profile from the current keyboard
 * layout, hook its last-input-type event and record it as active; Detach methods tear it down and
 * unhook it. That event's handler maps the input source to a device family. The DeviceType setter
 * then applies cursor, mouse and dead-zone changes and broadcasts OnActiveDeviceChanged. The class
 * also runs timed gamepad vibration on a GameManager coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnityEngine;

namespace CrossingSouls
{
    /// <summary>
    /// Motor intensity and a duration in seconds, which VibrateCoroutine counts down in unscaled
    /// time.
    /// </summary>
    [System.Serializable]
    public struct VibrationPreset
    {
        public float intensity;
        public float seconds;

        public VibrationPreset(float _intensity, float _seconds) {
            intensity = _intensity;
            seconds = _seconds;
        }
    }
    
    public class InputProfileController
    {
        public enum DeviceTypeEnum
        {
            KeyboardMouse,
            Xbox,
            PlayStation
        }

        /// <summary>
        /// Raised only from the DeviceType setter; InputImageController listens to it.
        /// </summary>
        public static event Action<DeviceTypeEnum> OnActiveDeviceChanged;

        public MenuInputProfile MenuInputProfile;
        public PlayerInputProfile PlayerInputProfile;
        public ArcadeInputProfile ArcadeInputProfile;
        public InventoryPauseInputProfile InventoryPauseInputProfile;
        public DialogueInputProfile DialogueInputProfile;
        
        private InControlInputModule _incontrolInputModule;
        /// <summary>
        /// Starts as a plain InputProfile, which matches none of the cases in the layout handler.
        /// </summary>
        private InputProfile _activeProfile;
        private string _keyboardLayout;
        private DeviceTypeEnum _deviceType;

        public DeviceTypeEnum DeviceType
        {
            get => _deviceType;
            // Side effects run only on an actual change, and the dead zones go to whichever device
            // is active at that moment.
            private set
            {
                if (_deviceType != value)
                {
                    _deviceType = value;
                    Cursor.visible = DeviceType == DeviceTypeEnum.KeyboardMouse;
                    _incontrolInputModule.allowMouseInput = DeviceType == DeviceTypeEnum.KeyboardMouse;
                    // A lower dead zone of 0.4 ignores small stick movement near the centre on
                    // both sticks.
                    InputManager.ActiveDevice.LeftStick.LowerDeadZone = 0.4f;
                    InputManager.ActiveDevice.RightStick.LowerDeadZone = 0.4f;
                    OnActiveDeviceChanged?.Invoke(_deviceType);
                }
            }
        }

        public static bool AnyKeyIsPressed => InputManager.AnyKeyIsPressed;
        
        public InputProfileController(InControlInputModule incontrolInputModule)
        {
            _keyboardLayout = GameManager.SettingsController.KeyboardLayout;
            _incontrolInputModule = incontrolInputModule;
            _activeProfile = new InputProfile(_incontrolInputModule, _keyboardLayout);
            // The field already defaults to KeyboardMouse, the first enum value, so this
            // assignment is no change and the setter's cursor, mouse and event side effects do not
            // run here.
            DeviceType = DeviceTypeEnum.KeyboardMouse;
            // Keeps the cursor confined to the game window.
            Cursor.lockState = CursorLockMode.Confined;
            
            // Each profile is built and destroyed straight away, so the fields are filled but no
            // profile is attached until a caller uses an Attach method.
            MenuInputProfile = new MenuInputProfile(_incontrolInputModule, GameManager.SettingsController.KeyboardLayout);
            MenuInputProfile.Destroy();
            
            PlayerInputProfile = new PlayerInputProfile(_incontrolInputModule, GameManager.SettingsController.KeyboardLayout);
            PlayerInputProfile.Destroy();
            
            InventoryPauseInputProfile = new InventoryPauseInputProfile(_incontrolInputModule, GameManager.SettingsController.KeyboardLayout);
            InventoryPauseInputProfile.Destroy();
            
            ArcadeInputProfile = new ArcadeInputProfile(_incontrolInputModule, GameManager.SettingsController.KeyboardLayout);
            ArcadeInputProfile.Destroy();
            
            DialogueInputProfile = new DialogueInputProfile(_incontrolInputModule, GameManager.SettingsController.KeyboardLayout);
            DialogueInputProfile.Destroy();

            // Static event; the subscription lasts until the finalizer removes it.
            SettingsController.OnKeyboardLayoutChanged += OnKeyboardLayoutChanged;
        }

        ~InputProfileController()
        {
            SettingsController.OnKeyboardLayoutChanged -= OnKeyboardLayoutChanged;
        }

        /// <summary>
        /// Bindings are set up in profile constructors, so the active profile is detached and
        /// rebuilt to pick up the new layout. The argument itself is not used.
        /// </summary>
        private void OnKeyboardLayoutChanged(string newLanguage)
        {
            if (_activeProfile is MenuInputProfile)
            {
                DetachMenuInputProfile();
                AttachMenuInputProfile();
            }
            else if (_activeProfile is PlayerInputProfile)
            {
                DetachPlayerInputProfile();
                AttachPlayerInputProfile();
            }
            else if (_activeProfile is InventoryPauseInputProfile)
            {
                DetachInventoryPauseInputProfile();
                AttachInventoryPauseInputProfile();
            }
            else if (_activeProfile is ArcadeInputProfile)
            {
                DetachArcadeInputProfile();
                AttachArcadeInputProfile();
            }
            else if (_activeProfile is DialogueInputProfile)
            {
                DetachDialogueInputProfile();
                AttachDialgueInputProfile();
            }
        }

        /// <summary>
        /// Replaces the field with a new instance instead of reusing the one built in the
        /// constructor, and clears input state before it becomes active.
        /// </summary>
        public void AttachMenuInputProfile()
        {
            MenuInputProfile = new MenuInputProfile(_incontrolInputModule, GameManager.SettingsController.KeyboardLayout);
            // This handler is shared by all five profiles and is what drives DeviceType.
            MenuInputProfile.OnLastInputTypeChanged += InputMenuProfile_OnLastInputTypeChanged;
            MenuInputProfile.ClearInputState();
            _activeProfile = MenuInputProfile;
        }

        public void DetachMenuInputProfile()
        {
            // Detach does not reset _activeProfile, so the layout handler still treats this
            // profile as active and will rebuild it.
            MenuInputProfile.Destroy();
            MenuInputProfile.OnLastInputTypeChanged -= InputMenuProfile_OnLastInputTypeChanged;
            MenuInputProfile.ClearInputState();
        }

        public void AttachPlayerInputProfile()
        {
            PlayerInputProfile = new PlayerInputProfile(_incontrolInputModule, GameManager.SettingsController.KeyboardLayout);
            PlayerInputProfile.OnLastInputTypeChanged += InputMenuProfile_OnLastInputTypeChanged;
            PlayerInputProfile.ClearInputState();
            _activeProfile = PlayerInputProfile;
        }

        public void DetachPlayerInputProfile()
        {
            PlayerInputProfile.Destroy();
            PlayerInputProfile.OnLastInputTypeChanged -= InputMenuProfile_OnLastInputTypeChanged;
            PlayerInputProfile.ClearInputState();
        }

        public void AttachInventoryPauseInputProfile()
        {
            InventoryPauseInputProfile = new InventoryPauseInputProfile(_incontrolInputModule, GameManager.SettingsController.KeyboardLayout);
            InventoryPauseInputProfile.OnLastInputTypeChanged += InputMenuProfile_OnLastInputTypeChanged;
            InventoryPauseInputProfile.ClearInputState();
            _activeProfile = InventoryPauseInputProfile;
        }

        public void DetachInventoryPauseInputProfile()
        {
            InventoryPauseInputProfile.Destroy();
            InventoryPauseInputProfile.OnLastInputTypeChanged -= InputMenuProfile_OnLastInputTypeChanged;
            InventoryPauseInputProfile.ClearInputState();
        }

        public void AttachArcadeInputProfile()
        {
            ArcadeInputProfile = new ArcadeInputProfile(_incontrolInputModule, GameManager.SettingsController.KeyboardLayout);
            ArcadeInputProfile.OnLastInputTypeChanged += InputMenuProfile_OnLastInputTypeChanged;
            ArcadeInputProfile.ClearInputState();
            _activeProfile = ArcadeInputProfile;
        }

        public void DetachArcadeInputProfile()
        {
            ArcadeInputProfile.Destroy();
            ArcadeInputProfile.OnLastInputTypeChanged -= InputMenuProfile_OnLastInputTypeChanged;
            ArcadeInputProfile.ClearInputState();
        }
        
        public void AttachDialgueInputProfile()
        {
            DialogueInputProfile = new DialogueInputProfile(_incontrolInputModule, GameManager.SettingsController.KeyboardLayout);
            DialogueInputProfile.OnLastInputTypeChanged += InputMenuProfile_OnLastInputTypeChanged;
            DialogueInputProfile.ClearInputState();
            _activeProfile = DialogueInputProfile;
        }

        public void DetachDialogueInputProfile()
        {
            DialogueInputProfile.Destroy();
            DialogueInputProfile.OnLastInputTypeChanged -= InputMenuProfile_OnLastInputTypeChanged;
            DialogueInputProfile.ClearInputState();
        }

        /// <summary>
        /// Only keyboard, mouse and device sources change DeviceType; any other source type leaves
        /// it as is.
        /// </summary>
        private void InputMenuProfile_OnLastInputTypeChanged(BindingSourceType obj)
        {
            switch (obj)
            {
                case BindingSourceType.KeyBindingSource:
                case BindingSourceType.MouseBindingSource:
                    DeviceType = DeviceTypeEnum.KeyboardMouse;
                    break;
                
                case BindingSourceType.DeviceBindingSource:
                case BindingSourceType.UnknownDeviceBindingSource:
                    // The device family comes from the style of InputManager.ActiveDevice.
                    var inputDevice = InputManager.ActiveDevice;
                    switch (inputDevice.DeviceStyle)
                    {
                        case InputDeviceStyle.PlayStation2:
                        case InputDeviceStyle.PlayStation3:
                        case InputDeviceStyle.PlayStation4:
                            DeviceType = DeviceTypeEnum.PlayStation;
                            break;
                        
                        case InputDeviceStyle.Xbox360:
                        case InputDeviceStyle.XboxOne:
                            DeviceType = DeviceTypeEnum.Xbox;
                            break;
                        
                        // Any other controller style, including unrecognised ones, is treated as
                        // PlayStation.
                        default:
                            DeviceType = DeviceTypeEnum.PlayStation;
                            break;
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Each preset gives intensity first, then seconds; for example, Bomb runs at 0.7 for 0.3 s
        /// and LongVibration at 0.75 for 2 s.
        /// </summary>
        public static readonly VibrationPreset VeryLow = new VibrationPreset(0.2f, 0.2f);
        public static readonly VibrationPreset Low = new VibrationPreset(0.4f, 0.2f);
        public static readonly VibrationPreset Bomb = new VibrationPreset(0.7f, 0.3f);
        public static readonly VibrationPreset NormalDamage = new VibrationPreset(0.7f , 0.2f);
        public static readonly VibrationPreset LongVibration = new VibrationPreset(0.75f , 2f);

        public void Vibrate(float intensity, float seconds)
        {
            // Does nothing when vibration is off in settings or when the last input came from
            // keyboard or mouse.
            if (GameManager.SettingsController.Vibration)
            {
                if (DeviceType == DeviceTypeEnum.PlayStation || DeviceType == DeviceTypeEnum.Xbox)
                {
                    // Runs on GameManager.Instance because this class is not a MonoBehaviour and
                    // cannot start coroutines itself.
                    GameManager.Instance.StartCoroutine(VibrateCoroutine(intensity , seconds));
                }
            }
        }

        public void Vibrate(VibrationPreset preset)
        {
            // Unpacks a preset into the float overload, so both paths share the same checks.
            Vibrate(preset.intensity , preset.seconds);
        }

        private IEnumerator VibrateCoroutine(float intensity, float seconds)
        {
            // Stops any running vibration before starting the new one.
            InputManager.ActiveDevice.StopVibration();
            
            InputManager.ActiveDevice.Vibrate(intensity);
            // Counts down with unscaled time, so the duration holds even when Time.timeScale is 0.
            // For example, 0.2 s at 60 fps lasts about 12 to 13 frames, ending once seconds drops
            // below zero.
            while (seconds >= 0f)
            {
                yield return 0;
                seconds -= Time.unscaledDeltaTime;
            }
            InputManager.ActiveDevice.StopVibration();
        }
    }
}
