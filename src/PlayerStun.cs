/*
 * Each time it is enabled, flashes the screen white for two seconds and starts the stun particles
 * and sound. It also sends StunByBomb with effectTime upward from every Enemy-tagged collider on
 * the affected layers within radius of the active player.
 */
using CrossingSouls.Player;
using UnityEngine;

public class PlayerStun : MonoBehaviour {
	[SerializeField]
	private float radius;

	[SerializeField]
	private float effectTime;

	[SerializeField]
	private LayerMask affectedLayers;

	private ParticleSystem _stunParticles;
	private AudioSource _sfx;

	#region Mono Behaviours

	void Awake () {
		_sfx = transform.Find ("SFX").GetComponent (typeof(AudioSource)) as AudioSource;
		_stunParticles = transform.Find ("Stun Particles").GetComponent(typeof(ParticleSystem)) as ParticleSystem;
	}

	void OnEnable () {
		GameManager.SceneController.Blink (Color.white, 2f);
		var em = _stunParticles.emission;
		em.rateOverTime = 25f;
		_sfx.Play();

		var affected = Physics2D.OverlapCircleAll(PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentPosition, radius, affectedLayers);
		for (int i = 0; i < affected.Length; i++) {
			if(affected[i].CompareTag("Enemy")) {
				affected[i].gameObject.SendMessageUpwards("StunByBomb", effectTime);
			}
		}
	}
	#endregion
}
