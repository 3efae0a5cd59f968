/*
 * A lobbed projectile moved only by a parabolic force from CSRigidbody. It can end in two ways:
 * Explode, from the base wall-hit event, damages just the collider it hit, while
 * ExplodeWithExplossion, passed to AddParaboleForce as a callback, damages everything within
 * damageRadius around the shadow. The _isExploded flag, reset on each enable, lets only the first
 * of the two run.
 */
using System;
using UnityEngine;
using CrossingSouls.Combat;
using UnityToolbag;
using CrossingSouls;

public class ParaboleProjectile : Projectile {

    [Header("Parabole Projectile Setup")]
    [SerializeField]
    private float damageRadius;

    private bool _isExploded;
    protected Collider2D[] _targets;

    protected override void Awake()
    {
        base.Awake();
        // The buffer holds two colliders, so one radius check damages at most two targets.
        _targets = new Collider2D[2];
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _isExploded = false;
    }

    protected override void OnDisable()
    {
        CancelInvoke();
        base.OnDisable();
    }

    public override void Explode(Collider2D colliderHit, bool hitIgnored)
    {
        if(!_isExploded){
            if (!hitIgnored || (hitIgnored && colliderHit != null && !ignoreTags.Contains(colliderHit.tag)))
            {
                _isExploded = true;
                CancelInvoke();
                // This is the base single-target LookForDamage, not the radius version below, and
                // unlike the base Explode no interaction check runs.
                LookForDamage(colliderHit);
                ExplodeVisualEffects();
                DisableProjectile();
            }
        }
    }

    protected void ExplodeWithExplossion() 
    {
        if(!_isExploded){
            _isExploded = true;
            CancelInvoke();
            LookForDamage();
            ExplodeVisualEffects();
            DisableProjectile();
        }
    }

    protected virtual void LookForDamage()
    {
        if (damageRadius > 0)
        {
            // Clearing matters because the loop walks the whole buffer rather than targetsCount,
            // so entries left from an earlier explosion would be hit again.
            Array.Clear(_targets, 0, _targets.Length);
            // Only colliders on the DamageArea layer are found, centred on the shadow rather than
            // the sprite.
            int targetsCount = Physics2D.OverlapCircleNonAlloc(_objectWorldPosition.ShadowTransform.position, damageRadius, _targets, (1<<LayerMask.NameToLayer("DamageArea")));

            if(targetsCount>0)
            {
                for (int i = 0; i < _targets.Length; i++)
                { 
                    Collider2D col = _targets[i];
                    if (col != null && !ignoreTags.Contains(col.tag))
                    {
                        attackInfo.ConfigureAttack(_objectWorldPosition, _csRigidbody.Velocity);
                        col.SendMessageUpwards("TakeDamage", attackInfo, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
    }

    protected override void ExplodeVisualEffects()
    {
        if (destroyParticles != null) ProjectileDestroyParticles.Instantiate(destroyParticles, _objectWorldPosition.SpriteTransform.position, _objectWorldPosition.EntitySize, _objectWorldPosition.ShadowLevel);
        if (areaOfEffect != null) Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(areaOfEffect, _objectWorldPosition.CurrentPosition, _objectWorldPosition.ShadowLevel);
        if (_trailRenderer) _trailRenderer.enabled = false;
    }

    public override void RotateRenderers(Quaternion quaternion)
    {
        //nothing to do here, just a rounded ball
    }

    public override void TakeSwing(AttackInfo attackInfo)
    {
        //nothing to do here, just a rounded ball.
    }

    /// <summary>
    /// Left empty so velocity set through the base class has no effect; motion comes only from
    /// AddParaboleForce.
    /// </summary>
    public override void SetVelocity(Vector2 velocity)
    {
    }

    public void AddParaboleForce(Vector2 targetPosition, float speed, float mode)
    {
        _csRigidbody.AddParaboleForce(targetPosition, speed, mode, CSRigidbody.CollisionTypes.Everything, null, ExplodeWithExplossion);
    }

    public static ParaboleProjectile Instantiate(GameObject prefab, Vector2 position, int level, float spriteHeight, Vector2 targetPosition, float speed, float mode, AttackInfo.AttackInfoDelegate OnAttackAccepted = null)
    {
        // The spawn point is moved down by the sprite height, e.g. position (3, 5) with
        // spriteHeight 1.5 gives (3, 3.5).
        Vector2 realPosition = position - (Vector2.up * spriteHeight);
        ParaboleProjectile _paraboleClone = PrefabPoolingManager.Instance.GetPooledPrefab(prefab, realPosition, level).GetComponent<ParaboleProjectile>();
        // The projectile's level is set three above the shadow level it is spawned on.
        _paraboleClone._objectWorldPosition.CurrentLevel = level + 3;
        _paraboleClone._objectWorldPosition.ShadowLevel = level;
        _paraboleClone._objectWorldPosition.SpriteHeight = spriteHeight;
        _paraboleClone.attackInfo.OnAttackAccepted = OnAttackAccepted;
        _paraboleClone.AddParaboleForce(targetPosition, speed, mode);
        return _paraboleClone;
    }
}
