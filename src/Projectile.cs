/*
 * Base projectile, reused through PrefabPoolingManager. Instantiate takes a pooled copy and sets
 * its shadow offset, callback and velocity; OnEnable subscribes Explode to CSRigidbody's wall
 * detection, restarts the trail and schedules DisableProjectile after autoDisableTime. Explode
 * runs interaction, damage and effects in that order and then deactivates the object. A returnable
 * projectile that takes a swing speeds up in the attack direction and gains enemy layers in its
 * collision mask, which OnDisable restores from the mask cached in Awake.
 */
using System;
using UnityEngine;
using System.Collections;
using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.Combat;
using CrossingSouls.Audio;
using System.Collections.Generic;

public class Projectile : MonoBehaviour {

	[SerializeField]
	protected string ignoreTags;
	[SerializeField]
	public bool returnable;
	[SerializeField]
	public bool interactuable;


	[Header("Attack Info")]
	[SerializeField]
	public AttackInfo attackInfo;
	
	[Header("On Destroy")]
	[SerializeField]
	protected GameObject destroyParticles;
	[SerializeField]
	protected GameObject areaOfEffect;

	[Header("On Return")]
	[SerializeField]
	protected AudioClip returnAudioClip;

    [Header("Projectile logic")]
    [SerializeField]
    public float autoDisableTime = 3;


	protected ObjectWorldPosition _objectWorldPosition;
	protected AudioSource _audioSource;
	protected CSRigidbody _csRigidbody;
	protected CircleCollider2D _interactiveArea;
	protected TrailRenderer _trailRenderer;
	protected ParticleSystem _trailParticles;

	protected Collider2D[] _interactives;

    private int _cacheLayerMask;

    public float RotationAngle
    {
        get;
        private set;
    }

    public ObjectWorldPosition ObjectWorldPosition
    {
        get
        {
            return _objectWorldPosition;
        }
    }

	protected virtual void Awake () 
	{
		_objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
		_audioSource = GetComponentInChildren(typeof(AudioSource)) as AudioSource;
		_csRigidbody = GetComponent(typeof(CSRigidbody)) as CSRigidbody;
		
		Transform tmpTransform = transform.Find("Sprite/InteractiveArea");
		if(tmpTransform!=null){
			_interactiveArea = tmpTransform.GetComponent(typeof(CircleCollider2D)) as CircleCollider2D;
			if(interactuable){
				// The interaction buffer is created only if interactuable is already set when
				// Awake runs; LookForInteraction uses it whenever interactuable is true.
				_interactives = new Collider2D[2];
			}
		}

		tmpTransform = null;
		tmpTransform = transform.Find("Sprite/Trail");
		if(tmpTransform!=null){
			_trailRenderer = tmpTransform.GetComponent(typeof(TrailRenderer)) as TrailRenderer;
			_trailParticles = tmpTransform.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
		}
		
		if (destroyParticles!=null) Singleton<PrefabPoolingManager>.Instance.CreatePool(destroyParticles, 2);		
		if (areaOfEffect!=null) Singleton<PrefabPoolingManager>.Instance.CreatePool(areaOfEffect, 2);
        // The original mask is kept so OnDisable can drop the layers TakeSwing adds.
        _cacheLayerMask = _csRigidbody.collisionLayer.value;
	}

	protected virtual void OnEnable()
	{
		// Removing before adding keeps a single subscription when a pooled object is enabled
		// again.
		_csRigidbody.OnWallDetection -= Explode;
		_csRigidbody.OnWallDetection += Explode;
		
		if(returnable||interactuable){
			if(_interactiveArea!=null&&!_interactiveArea.enabled){
				_interactiveArea.enabled = true;
			}
		}
		
		if(_trailRenderer)
		{
			StartCoroutine("ResetTrail");
		}

        if (autoDisableTime > 0)
        {
            // Cancelling first leaves one pending disable per enable; a value of zero or less
            // turns the timer off.
            CancelInvoke("DisableProjectile");
            Invoke("DisableProjectile", autoDisableTime);
        }
	}

	protected virtual void OnDisable()
	{
		_csRigidbody.OnWallDetection -= Explode;
		_objectWorldPosition.SpriteHeight = 0;
        _csRigidbody.collisionLayer.value = _cacheLayerMask;
	}

	public virtual void Explode (Collider2D colliderHit, bool hitIgnored) {
		// The hit is handled when it isn't flagged as ignorable, or when it is flagged but the
		// collider's tag is outside ignoreTags; a flagged hit with no collider is dropped.
		if (!hitIgnored || (hitIgnored && colliderHit!=null && !ignoreTags.Contains(colliderHit.tag))) {
	        // Cancels the pending auto-disable, since the projectile deactivates at the end of
	        // this call anyway.
	        CancelInvoke();
			LookForInteraction();
	        LookForDamage(colliderHit);
	        ExplodeVisualEffects();
	        DisableProjectile();
		}
	}

	protected virtual void LookForInteraction()
	{
		if(interactuable){
			Array.Clear(_interactives, 0, _interactives.Length);
			int targetsCount = Physics2D.OverlapCircleNonAlloc(_interactiveArea.transform.position, _interactiveArea.radius, _interactives, 1<<LayerMask.NameToLayer("InteractiveArea"));
			if(targetsCount>0){
				// The whole buffer is scanned, which is why it is cleared first, and the
				// projectile's own area is skipped.
				for (int i = 0; i < _interactives.Length; i++)
				{
					Collider2D col = _interactives[i];
					
					if (col != null && col != _interactiveArea)
					{
						attackInfo.ConfigureAttack(_objectWorldPosition, _csRigidbody.Velocity);
						col.SendMessageUpwards("TakeInteraction", attackInfo, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}

	protected virtual void LookForDamage(Collider2D collider)
	{	
		if(collider==null||ignoreTags.Contains(collider.tag)){
			return;
		}

		attackInfo.ConfigureAttack(_objectWorldPosition, _csRigidbody.Velocity);
		// Players are damaged through the visible character's CharacterDamage; anything else gets
		// a TakeDamage message up its hierarchy, and objects without a receiver are passed over.
		if(collider.CompareTag("Player")){
			RealmPlayer realmPlayer = collider.GetComponentInParent(typeof(RealmPlayer)) as RealmPlayer;
			if(realmPlayer.VisibleCharacter != null)
			{
				realmPlayer.VisibleCharacter.CharacterDamage.TakeDamage(attackInfo);
			}
		}
		else
		{
			collider.transform.SendMessageUpwards("TakeDamage", attackInfo, SendMessageOptions.DontRequireReceiver);
		}
	}

	protected virtual void ExplodeVisualEffects () {

		if(destroyParticles!=null) {
			float _xValue = 0;

			// Picks the shadow edge for the particles: velocity (3, 1) gives bounds.max.x, while
			// (-3, 1) or (0, 2) give bounds.min.x, since x is compared with y, not with zero.
			if(_csRigidbody.Velocity.x>(_csRigidbody.Velocity.y))
			{
				_xValue = _objectWorldPosition.ShadowRenderer.bounds.max.x;
			}
			else
			{
				_xValue = _objectWorldPosition.ShadowRenderer.bounds.min.x;
			}

			ProjectileDestroyParticles.Instantiate(destroyParticles, new Vector2(_xValue, _objectWorldPosition.SpriteTransform.position.y), _objectWorldPosition.EntitySize, _objectWorldPosition.ShadowLevel);

		}
		if (areaOfEffect!=null) Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(areaOfEffect, _objectWorldPosition.CurrentPosition, _objectWorldPosition.ShadowLevel);
		if (_trailRenderer!=null) _trailRenderer.enabled = false;
	}

	protected virtual void DisableProjectile()
	{
        gameObject.SetActive(false);
	}
	
	public virtual void RotateRenderers(Quaternion quaternion)
	{
		if(_objectWorldPosition.SpriteRenderer != null)
        {
            _objectWorldPosition.SpriteRenderer.transform.rotation = quaternion;
        }
		else
		{
            ParticleSystem _particle = null;
            if ((_particle = _objectWorldPosition.SpriteTransform.GetComponent<ParticleSystem>()) != null)
            {
                RotationAngle = quaternion.eulerAngles.z;
                ParticleSystem.MainModule module = _particle.main;
                // Particles take radians with the opposite sign, so a 90° turn gives a start
                // rotation of -π/2.
                module.startRotation = -RotationAngle * Mathf.Deg2Rad;
            }
            else
            {
                Debug.LogError("There is not sprite renderer nor particles attached to this projectile. Did you forget something?");
            }
		}
		
		if(_objectWorldPosition.ShadowRenderer != null)
        {
			_objectWorldPosition.ShadowRenderer.transform.rotation = quaternion;
        }

		// RotationAngle is only updated in the particle branch above, so with a sprite renderer
		// the trail particles keep the last stored angle, zero by default.
		if(_trailParticles!=null)
		{
            ParticleSystem.MainModule module = _trailParticles.main;
            module.startRotation = -RotationAngle * Mathf.Deg2Rad;
		}
	}

	protected virtual IEnumerator ResetTrail () {
		// A zero time empties the trail; waiting for the end of the frame before restoring 0.1
		// seconds lets it start fresh where the projectile now is.
		_trailRenderer.time = 0;
		yield return new WaitForEndOfFrame();
		_trailRenderer.enabled = true;
		_trailRenderer.time = 0.1f;
	}

	public virtual void TakeSwing(AttackInfo attackInfo)
	{
		if(returnable)
		{
			if(attackInfo.OnAttackAccepted!=null)
			{
				attackInfo.OnAttackAccepted(_objectWorldPosition, attackInfo);
			}
			
			// Speed is scaled by 1.75 along AttackDirection, e.g. speed 4 becomes 7 times that
			// direction.
			SetVelocity(_csRigidbody.Velocity.magnitude * 1.75f * attackInfo.AttackDirection);
			
			AudioManager.PlayOneShotClip(returnAudioClip, 1, Singleton<AudioManager>.Instance.SFXMixer.FindMatchingGroups("Objects")[0], 0);
			
			//Projectile can faster hit any enemy wall or enemy object for a certain time.
			_csRigidbody.collisionLayer.value|= (1<<LayerMask.NameToLayer("EnemyWall"));
			_csRigidbody.collisionLayer.value|= (1<<LayerMask.NameToLayer("Enemy"));
			
			if(attackInfo.OnAttackFinished!=null)
			{
				attackInfo.OnAttackFinished(_objectWorldPosition, attackInfo);
			}
		}

	}

	public virtual void SetVelocity(Vector2 velocity)
	{
		_csRigidbody.SetVelocity(velocity);
		if(velocity!=Vector2.zero&&_trailParticles!=null)
		{
			_trailParticles.Play();
		}
	}

	public static Projectile Instantiate(GameObject prefab, Vector3 position, Vector2 velocity, float shadowOffset, int level, AttackInfo.AttackInfoDelegate OnAttackAccepted=null)
	{
		Projectile _projectileClone = PrefabPoolingManager.Instance.GetPooledPrefab(prefab, position, level).GetComponent<Projectile>();
		_projectileClone._objectWorldPosition.EntitySize = shadowOffset;
		// Assigned on every spawn, so the null default clears a callback left by an earlier use of
		// the pooled object.
		_projectileClone.attackInfo.OnAttackAccepted = OnAttackAccepted;
		_projectileClone.SetVelocity(velocity);
		return _projectileClone;
	}
}
