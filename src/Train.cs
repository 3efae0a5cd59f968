/*
 * Sends a train upward at a fixed speed. While the game is playing and the active player is within
 * 50 units, it keeps a constant camera shake whose strength rises as the train gets closer.
 */
using CrossingSouls;
using CrossingSouls.Player;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class Train : MonoBehaviour
{
	[SerializeField]
	private float speed;
	[SerializeField]
	private ConstantShakePreset shake;

	private Rigidbody2D _ridigbody;
	private ConstantShakePreset _shake;
	private bool _shaking;

	private void Awake() 
	{
		_ridigbody = GetComponent(typeof(Rigidbody2D)) as Rigidbody2D;
		// A copy of the preset is given the changing intensity, so the assigned preset asset is
		// not modified.
		_shake = Instantiate(shake);
	}

	private void Start() 
	{
		_ridigbody.velocity = Vector2.up * speed;

		ApplyCameraShakeIntensity();
	}

	private void Update() 
	{
		if(GameManager.State == GameManager.States.Playing)
			ApplyCameraShakeIntensity();
	}

	private void ApplyCameraShakeIntensity() 
	{
		float distance = Vector2.Distance(Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentPosition, transform.position);

		if (distance < 50)
		{
			_shake.Intensity = GetCameraShakeIntensity(distance);
			ProCamera2DShake.Instance.ConstantShake(_shake);
			_shaking = true;
		}
		else if (_shaking)
		{
			ProCamera2DShake.Instance.StopConstantShaking();
			_shaking = false;
		}
	}

	private float GetCameraShakeIntensity(float distance)
	{
		// Intensity is 5 plus 50 divided by distance: 10 at 10 units and 6 at 50.
		return 5 + (1 / distance) * 50f;
	}
}
