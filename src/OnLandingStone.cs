/*
 * Gives a falling stone its landing feedback. When its CSRigidbody reports that the sprite has
 * landed, it shows the VFX child, shakes the camera, vibrates the controller and plays a one-shot
 * sound through the first mixer group matching Objects.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls;
using CrossingSouls.Audio;
using CrossingSouls.TileDev;
using UnityEngine;

public class OnLandingStone : MonoBehaviour
{
	public VibrationPreset vibration;
	public ShakePreset shakePreset;
	public AudioClip sfx;

	private GameObject _vfx;
	private CSRigidbody _csRigidbody;
	
	private void Start() 
	{
		_vfx = Utils.FindDeepChild(transform, "VFX").gameObject;
		_csRigidbody = GetComponent(typeof(CSRigidbody)) as CSRigidbody;
		// Removing the handler before adding it keeps the landing effects from being subscribed
		// twice.
		_csRigidbody.OnSpriteLanded -= OnSpriteLanded;
		_csRigidbody.OnSpriteLanded += OnSpriteLanded;
	}

	private void OnEnable()
	{
		if (_csRigidbody != null)
		{
			_csRigidbody.OnSpriteLanded -= OnSpriteLanded;
			_csRigidbody.OnSpriteLanded += OnSpriteLanded;
		}
	}

	private void OnDisable() 
	{
		_csRigidbody.OnSpriteLanded -= OnSpriteLanded;
	}

	private void OnSpriteLanded(Tile onTileLanded)
	{
		_vfx.SetActive(true);
		GameManager.CSCamera.Shake(shakePreset);
		GameManager.InputDeviceController.Vibrate(vibration);
		AudioManager.PlayOneShotClip(sfx, 1f, Singleton<AudioManager>.Instance.SFXMixer.FindMatchingGroups("Objects")[0]);
	}
}
