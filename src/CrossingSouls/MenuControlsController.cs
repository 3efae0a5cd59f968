/*
 * Shows the control-scheme image that matches the active input device. Awake finds the Xbox, Play
 * Station and Desktop children, and OnDeviceChanged activates only the one for the current device
 * type. The device-change subscription is renewed on enable and dropped on disable. On each enable
 * the desktop image switches between the AZERTY and QWERTY sprites.
 */
using CrossingSouls.UI;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace CrossingSouls
{
    public class MenuControlsController : MonoBehaviour
    {
        public Sprite QWERTY;
        public Sprite AZERTY;

        GameObject _xbox;
        GameObject _playStation;
        GameObject _desktop;

        UnityEngine.UI.Image _desktopImage;


        #region Awake/Begin

        void Awake()
        {
            _xbox = transform.Find("Xbox").gameObject;
            _playStation = transform.Find("Play Station").gameObject;
            _desktop = transform.Find("Desktop").gameObject;
            _desktopImage = _desktop.GetComponent(typeof(UnityEngine.UI.Image)) as UnityEngine.UI.Image;

            // Unsubscribing before subscribing keeps the handler from being registered twice when
            // both Awake and OnEnable run.
            InputProfileController.OnActiveDeviceChanged -= OnDeviceChanged;
            InputProfileController.OnActiveDeviceChanged += OnDeviceChanged;
        }

        void OnEnable()
        {
            InputProfileController.OnActiveDeviceChanged -= OnDeviceChanged;
            InputProfileController.OnActiveDeviceChanged += OnDeviceChanged;
            // Applies the current device right away, since the event only reports later changes.
            OnDeviceChanged(GameManager.InputDeviceController.DeviceType);

            // Any layout value other than "AZERTY" shows the QWERTY sprite.
            _desktopImage.sprite = GameManager.SettingsController.KeyboardLayout == "AZERTY" ? AZERTY : QWERTY;

        }

        void OnDisable()
        {
            InputProfileController.OnActiveDeviceChanged -= OnDeviceChanged;
        }


        #endregion
        #region private

        private void OnDeviceChanged(InputProfileController.DeviceTypeEnum newDeviceType)
        {

            // A device type that matches none of the three hides all three children.
            _desktop.SetActive(newDeviceType == InputProfileController.DeviceTypeEnum.KeyboardMouse);
            _playStation.SetActive(newDeviceType == InputProfileController.DeviceTypeEnum.PlayStation);
            _xbox.SetActive(newDeviceType == InputProfileController.DeviceTypeEnum.Xbox);

        }

        #endregion
    }
}
