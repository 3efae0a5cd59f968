/*
 * Keeps this Image's sprite matched to the current input device type, subscribing to device
 * changes while enabled and applying the current type immediately on enable.
 */
using CrossingSouls;
using UnityEngine;
using UnityEngine.UI;

public class ImageByController : MonoBehaviour
{
	public Sprite desktop;
	public Sprite playStation;
	public Sprite xbox;

	private Image _sprite;

	private void OnEnable()
	{
		// Removing before adding prevents a duplicate subscription.
		InputProfileController.OnActiveDeviceChanged -= OnActiveDeviceChanged;
		InputProfileController.OnActiveDeviceChanged += OnActiveDeviceChanged;
		// Awake runs before the first OnEnable, so _sprite is already set here.
		OnActiveDeviceChanged(GameManager.InputDeviceController.DeviceType);
	}

	private void Awake()
	{
		_sprite = GetComponent<Image>();
	}

	private void OnDisable()
	{
		InputProfileController.OnActiveDeviceChanged -= OnActiveDeviceChanged;
	}

	private void OnActiveDeviceChanged(InputProfileController.DeviceTypeEnum obj)
	{
		switch (obj)
		{
			case InputProfileController.DeviceTypeEnum.KeyboardMouse:
				_sprite.sprite = desktop;
				break;
			case InputProfileController.DeviceTypeEnum.PlayStation:
				_sprite.sprite = playStation;
				break;
			// Any other device type, including Xbox, gets the xbox sprite.
			default:
				_sprite.sprite = xbox;
				break;
		}
	}

}
