/*
 * Fires a single rocket toward a target, timed by an animation event. Aim stores the target
 * transform and the direction from the enemy's shadow to the target. It updates the sprite flip,
 * resets the fire point and works out a whole-degree launch angle for the facing side. ShootCO
 * waits until ClipEventReceived sets _shoot, then spawns the rocket along the facing direction
 * with the angle applied. It also spawns an optional muzzle effect.
 */
using UnityEngine;
using System.Collections;	
using System.Collections.Generic;
using CrossingSouls.Entity.Enemies;

[CreateAssetMenu(menuName = "EnemyShootBehaviours/EnemyShootingRocket")]
public class EnemyShootingBehaviourRocket : EnemyShootingBehaviour {

    
    private bool _shoot;
    private float _angle;
    private Transform _targetTransform;
    public float shadowOffset;


    /// <summary>
    /// The fire point's local position captured at Init, restored on every Aim.
    /// </summary>
    private Vector3 _firePointInitPosition;
    public override void Init(EnemyShooting enemyShooting, Transform firePoint) {
        base.Init(enemyShooting, firePoint);
        _firePointInitPosition = _firePoint.localPosition;
    }

    protected override void ClipEventReceived(string info) {
        _shoot = true;
    }

    public override IEnumerator Aim(Transform target, float seconds) {
        _targetTransform = target;
        _attackDirection = (target.position - _enemyManager.ObjectWorldPosition.ShadowTransform.position).normalized;
        _enemyManager.EnemyAnimation.UpdateFlip(_attackDirection);
        _firePoint.localPosition = _firePointInitPosition;
        // Only a scale of exactly 1 counts as unflipped; any other value takes the mirrored
        // branch.
        if (_enemyManager.ObjectWorldPosition.SpriteRenderer.transform.localScale.x == 1f) {
            _angle = (int)(Mathf.Atan2(_attackDirection.y, _attackDirection.x) * Mathf.Rad2Deg);
        }
        else {
            // The mirrored branch measures the angle on the reversed direction. Direction (-0.7,
            // 0.7) gives -(-45) = 45. At launch it is multiplied by scale -1, giving a Z rotation
            // of -45. Unflipped (0.7, 0.7) gives 45 × 1 = 45.
            _angle = -(int)(Mathf.Atan2(-_attackDirection.y, -_attackDirection.x) * Mathf.Rad2Deg);
        }
        yield break;
    }

    public override IEnumerator ShootCO() {
        if (projectilePrefab != null) {
            // The flag is cleared first so that an event received before this shot cannot fire it
            // early.
            _shoot = false;
            while (!_shoot) yield return null;
            // The rocket's start direction is (scale.x, 0), so it leaves horizontally toward the
            // way the sprite faces.
            RocketProjectile.Instantiate(projectilePrefab, _firePoint.position.ToVector2(), new Vector2(_enemyManager.ObjectWorldPosition.SpriteRenderer.transform.localScale.x, 0), projectileSpeed, _targetTransform, Quaternion.Euler(0, 0, _angle * _enemyManager.ObjectWorldPosition.SpriteRenderer.transform.localScale.x), shadowOffset, _enemyManager.ObjectWorldPosition.ShadowLevel);
            if (weaponMuzzle != null) {
                Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(weaponMuzzle, _firePoint.position, _enemyManager.ObjectWorldPosition.ShadowLevel);
            }
        }
    }
}
