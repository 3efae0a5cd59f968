/*
 * Runs a bomb that starts its warning either after a fixed delay or when the active player comes
 * within range on the same shadow level. After that, the animator drives the blast. Warning marks
 * the explosion as scheduled and fires the animator trigger. LateUpdate calls Explode once the
 * Warning clip has played through. Landing on a tile, or the game entering a cutscene, in-game
 * cutscene or loading state, destroys the bomb at once.
 */
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using DG.Tweening;
using UnityEngine;
using UnityToolbag;

public class Bomb : CacheBehaviour {
	[Header("Setup")]
	[SerializeField]
	protected float distanceToExplode;

	[SerializeField]
	protected float timeToWarning = 2f;
	
	[Header("Visual Effects")]
	[SerializeField]
	protected GameObject explosionParticles;

	[SerializeField]
	protected Sprite decalSprite;

	[SerializeField]
	protected bool flash;

	[SerializeField]
	protected int flashTimes = 1;

	[SerializeField]
	protected bool blink = true;

	[SerializeField]
	protected ShakePreset cameraShakePreset;

	#region Internal class variables
	protected ObjectWorldPosition _worldPosition;
	protected PlayerWorldPosition _pwp;
	protected CSRigidbody _csRigidbody;
	protected Material _myMaterial;

	/// <summary>
	/// Set by Warning; ends the distance polling loop so proximity can trigger the warning only
	/// once.
	/// </summary>
	protected bool _explosionScheduled;
	#endregion
	#region Mono Behaviours
	protected virtual void Awake () {
		_worldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
		_csRigidbody = GetComponent(typeof(CSRigidbody)) as CSRigidbody;
		// Reading .material gives this renderer its own material instance, which the flash changes
		// and OnDestroy frees.
		_myMaterial = _worldPosition.SpriteRenderer.material;
	}

	protected virtual void OnEnable () {
		// Removing before adding keeps a re-enabled bomb from holding two subscriptions to each
		// event.
		_csRigidbody.OnSpriteLanded -= OnSpriteLandedHandler;
		_csRigidbody.OnSpriteLanded += OnSpriteLandedHandler;
		PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChangedHandler;
		PlayerManager.OnActiveCharacterChanged += OnActiveCharacterChangedHandler;
		GameManager.OnStateChanged -= OnGameManagerStateChange;
		GameManager.OnStateChanged += OnGameManagerStateChange;
	}

	protected virtual void OnDisable () {
		_csRigidbody.OnSpriteLanded -= OnSpriteLandedHandler;
		PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChangedHandler;
		GameManager.OnStateChanged -= OnGameManagerStateChange;
		StopAllCoroutines();
	}
	
	protected virtual void Start () {
		// Caches the active player's world position, which DistanceExplode reads;
		// OnActiveCharacterChangedHandler replaces it when the character changes.
		_pwp = PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition;
		// A range of zero or less makes a timed bomb: Warning runs after timeToWarning seconds.
		if (distanceToExplode <= 0) {
			 Invoke("Warning", timeToWarning);
		} else {

			StartCoroutine(DistanceExplode());
		}
	}

	IEnumerator DistanceExplode () {
		while(!_explosionScheduled) {
			// Waits out the frame while not Playing, while the player is on another shadow level,
			// or while the player is more than one level above its shadow, e.g. ShadowLevel 2 with
			// CurrentLevel 4.
			if(GameManager.State != GameManager.States.Playing || distanceToExplode == 0 || _pwp.ShadowLevel != _worldPosition.ShadowLevel || _pwp.CurrentLevel > _pwp.ShadowLevel + 1) {
				yield return null; continue;
			}
			
			float playerDistance = Vector2.Distance(_pwp.CurrentPosition, _worldPosition.CurrentPosition);
			if(playerDistance <= distanceToExplode) {
				TargetDetected();
			}
			
			yield return null;
		}
	}

	protected virtual void LateUpdate () {
		AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
		if (stateInfo.IsName("Warning")) {
			// normalizedTime reaches 1 when the Warning clip has completed one full play.
			if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 && GameManager.State == GameManager.States.Playing) {
				animator.SetTrigger ("Explode");
				Explode();
			}
		}
	}

	protected virtual void OnDestroy () {
		Destroy(_myMaterial);
	}

	#endregion

	protected virtual void TargetDetected () {
		// Cancel invoke, because player got near enough to trigger the warning and explode.
		CancelInvoke("Warning");
		Warning();
	}

	protected virtual void Warning () {
		_explosionScheduled = true;
		animator.SetTrigger ("Warning");
		if(flash) {
			StartCoroutine (_myMaterial.FlashTimes(flashTimes));
		}
	}

	protected virtual void Explode () {
		_worldPosition.ShadowTransform.gameObject.SetActive (false);
		
		_csRigidbody.SetVelocity(Vector2.zero, CSRigidbody.CollisionTypes.Everything);
		if( _worldPosition.SpriteRenderer.isVisible) {
			if(blink) {
				GameManager.SceneController.Blink (Color.white, 0.5f, 1);
			}

			if(cameraShakePreset != null) {
				GameManager.CSCamera.Shake (cameraShakePreset);
			}
		}
		if (explosionParticles != null) {
			// Particles appear 0.64 units above the shadow, on the bomb's current level.
			PrefabPoolingManager.Instance.GetPooledPrefab(explosionParticles, _worldPosition.ShadowTransform.position + Vector3.up * 0.64f, _worldPosition.CurrentLevel);
		}

		transform.Find("VFX").gameObject.SetActive(true);
		// The VFX sprite stays for 7 seconds, then fades over 3, and the bomb is destroyed; OnKill
		// also destroys it if the tween is killed first.
		transform.Find("VFX").GetComponent<SpriteRenderer>().DOFade( 0f, 3f)
				.SetDelay(7f)
				.OnComplete (delegate {
					Destroy(gameObject);
				})
				.OnKill(delegate {
		 			Destroy(gameObject);
				});
	}
	
	protected virtual void OnSpriteLandedHandler(Tile onTileLanded)
	{
		CancelInvoke("Warning");
		Destroy(gameObject);
	}

    private void OnActiveCharacterChangedHandler(CharacterManager newCharacter)
    {
		// Characters in the Duat realm are ignored, so the previous target stays tracked.
		if(newCharacter.Parent.Realm == Realms.Duat) {
			return;
		}

        _pwp = newCharacter.Parent.PlayerWorldPosition;
    }

	private void OnGameManagerStateChange (GameManager.States state) {
		if(state == GameManager.States.Cutscene || state == GameManager.States.Loading || state == GameManager.States.InGameCutscene) {
			StopAllCoroutines();
			CancelInvoke("Warning");
			Destroy(gameObject);
		}
	}
}
