/*
 * Keeps the three button prompts in step with the race. On each sub-stage it dims the previous
 * prompt and lights the one matching the sub-stage's button, and it plays the push animation when
 * the player presses. It dims the prompt when the stage finishes, and it resets every prompt's
 * device code when the active input device changes. Handlers are attached in OnEnable and removed
 * in OnDisable.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;

namespace CrossingSouls.Arcade.Races
{
    class HandController : MonoBehaviour
    {
        public Hand[] hands;

        private Hand _currentHand;

        private void Awake()
        {
            // Expects hands to hold at least three entries; all start dimmed until a sub-stage
            // lights one.
            hands[0].TurnOff();
            hands[1].TurnOff();
            hands[2].TurnOff();
        }

        private void Start()
        {
            // The device event fires only on a change, so the current device is applied once here.
            OnActiveDeviceChanged(GameManager.InputDeviceController.DeviceType);
        }

        private void OnEnable()
        {
            ArcadeRacesManager.OnSubStageStarted -= OnSubStageStarted;
            ArcadeRacesManager.OnSubStageStarted += OnSubStageStarted;

            ChrisArcadeRacesController.OnButtonPressed -= OnButtonPressed;
            ChrisArcadeRacesController.OnButtonPressed += OnButtonPressed;

            ArcadeRacesManager.OnStageFinished -= OnStageFinished;
            ArcadeRacesManager.OnStageFinished += OnStageFinished;

            InputProfileController.OnActiveDeviceChanged -= OnActiveDeviceChanged;
            InputProfileController.OnActiveDeviceChanged += OnActiveDeviceChanged;
        }

        private void OnActiveDeviceChanged(InputProfileController.DeviceTypeEnum obj)
        {
            switch (obj)
            {
                case InputProfileController.DeviceTypeEnum.KeyboardMouse:
                    // Device codes sent to the animators: keyboard 1, or 3 when the layout setting
                    // is "AZERTY"; Xbox 0; PlayStation 2. Any other device type leaves the codes
                    // as they were.
                    hands[0].SetDevice((GameManager.SettingsController.KeyboardLayout == "AZERTY") ? 3 : 1);
                    hands[1].SetDevice((GameManager.SettingsController.KeyboardLayout == "AZERTY") ? 3 : 1);
                    hands[2].SetDevice((GameManager.SettingsController.KeyboardLayout == "AZERTY") ? 3 : 1);
                    break;
                case InputProfileController.DeviceTypeEnum.Xbox:
                    hands[0].SetDevice(0);
                    hands[1].SetDevice(0);
                    hands[2].SetDevice(0);
                    break;
                case InputProfileController.DeviceTypeEnum.PlayStation:
                    hands[0].SetDevice(2);
                    hands[1].SetDevice(2);
                    hands[2].SetDevice(2);
                    break;
            }
        }

        private void OnStageFinished(ArcadeRacesStage stage)
        {
            if (_currentHand != null)
            {
                _currentHand.TurnOff();
            }
        }

        private void OnButtonPressed(PlayerAction button)
        {
            _currentHand.PushDown();
        }

        private void OnSubStageStarted(ArcadeRacesStage.ArcadeRacesSubStage subStage)
        {
            if (_currentHand != null)
            {
                _currentHand.TurnOff();
            }

            // The sub-stage's button value is cast to an index, so it must be 0 to 2 to match a
            // hand.
            _currentHand = hands[(int)subStage.button];
            _currentHand.TurnOn();
        }

        private void OnDisable()
        {
            ArcadeRacesManager.OnSubStageStarted -= OnSubStageStarted;
            ChrisArcadeRacesController.OnButtonPressed -= OnButtonPressed;
            ArcadeRacesManager.OnStageFinished -= OnStageFinished;

            InputProfileController.OnActiveDeviceChanged -= OnActiveDeviceChanged;
        }
    }
}
