/*
 * Debug component that logs and vibrates the device when Accept or SpecialMove is pressed in the
 * three input profiles, and logs changes of active device and device image.
 */
using UnityEngine;
using CrossingSouls;
using InControl;

public class InputChecker : MonoBehaviour {

    void OnEnable()
    {
        // Removing before adding keeps one subscription even if OnEnable runs twice; OnDisable
        // removes both so a disabled checker stops logging.
        InputProfileController.OnActiveDeviceChanged -= OnActiveDeviceChanged;
        InputProfileController.OnActiveDeviceChanged += OnActiveDeviceChanged;

        InputImageController.OnActiveDeviceImageChanged -= OnActiveDeviceImageChanged;
        InputImageController.OnActiveDeviceImageChanged += OnActiveDeviceImageChanged;
    }

    void OnDisable()
    {
        InputProfileController.OnActiveDeviceChanged -= OnActiveDeviceChanged;

        InputImageController.OnActiveDeviceImageChanged -= OnActiveDeviceImageChanged;
    }

    void Update()
    {
        // Each profile is checked on its own, so one frame can log and vibrate more than once; the
        // inventory profile uses the Low preset, the others full strength on both motors.
        if (GameManager.InputDeviceController.InventoryPauseInputProfile.Accept.WasPressed)
        {
            Debug.Log("Inventory Profile is Working");
            GameManager.InputDeviceController.Vibrate(InputProfileController.Low);
        }
        if (GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.WasPressed)
        {
            Debug.Log("Player Profile is Working");
            GameManager.InputDeviceController.Vibrate(1f,1f);
        }
        if (GameManager.InputDeviceController.MenuInputProfile.Accept.WasPressed)
        {
            Debug.Log("Menu Profile is Working");
            GameManager.InputDeviceController.Vibrate(1f, 1f);
        }
    }

    void OnActiveDeviceChanged(InputProfileController.DeviceTypeEnum activeDeviceType)
    {
        Debug.Log("Active Device is <b>" + activeDeviceType.ToString() + "</b>");
        Debug.Log(InputManager.ActiveDevice.Name + " / " + InputManager.ActiveDevice.Meta);
    }

    void OnActiveDeviceImageChanged(InputImageObject obj)
    {
        Debug.Log("Active InputDeviceImageObject is <b>" + obj.name + "</b>");
    }
}
