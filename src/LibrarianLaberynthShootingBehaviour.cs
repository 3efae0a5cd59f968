/*
 * Fires a volley of parallel bullets when the shoot animation event arrives. Aim snaps the enemy's
 * view direction to whole-number components, flips the sprite and places the fire point for the
 * facing side. ShootCO waits for ClipEventReceived. It then fires bullets all in the same frame,
 * each offset sideways from the fire point along the normal to the view direction. The lateral
 * slot cycles through firePoints positions spaced distanceBetweenBullets apart.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls.Player;

[CreateAssetMenu (menuName =  "EnemyShootBehaviours/Librarian Laberynth Shoot")]
public class LibrarianLaberynthShootingBehaviour : EnemyShootingBehaviour {
    
    public int bullets;
    public int firePoints;
    public float distanceBetweenBullets;

    private bool _shoot;
    private Vector3 _firePointInitPosition;
    
    public override void Init(EnemyShooting enemyShooting, Transform firePoint) {
        base.Init(enemyShooting, firePoint);
        _firePointInitPosition = _firePoint.transform.localPosition;
    }

    protected override void ClipEventReceived(string info) {
        _shoot = true;
    }

    public override IEnumerator Aim(Transform target, float seconds) {
        // Each component is rounded separately. (0.7, -0.3) becomes (1, 0), while (0.6, 0.6)
        // becomes (1, 1), which is not normalized, so diagonal shots are faster.
        _attackDirection = new Vector2 (Mathf.RoundToInt (_enemyManager.EnemyController.ViewDirection.x) , Mathf.RoundToInt (_enemyManager.EnemyController.ViewDirection.y));
        Debug.Log (_attackDirection);
        _enemyManager.EnemyAnimation.UpdateFlip(_attackDirection);
        _firePoint.transform.localPosition = _firePointInitPosition;
        Vector3 localPosition = _enemyManager.ObjectWorldPosition.SpriteRenderer.transform.localScale;
        // When the sprite is flipped, the fire point's local x moves to _firePointDistance and z
        // is set to -0.1.
        if (localPosition.x != 1) _firePoint.transform.localPosition = new Vector3(_firePointDistance, _firePoint.transform.localPosition.y, -0.1f);
        yield break;
    }

    public override IEnumerator ShootCO() {
        if (projectilePrefab != null) {
            _shoot = false;
            int firePointIndex = 0;
            Vector3 firePointPosition = _firePoint.transform.localPosition;
            // With bullets 5, spacing 0.2 and local x 0.5: 0.5 - 0.2 × 2 = 0.1.
            float baseDistance = firePointPosition.x - distanceBetweenBullets * (int)(bullets / 2f);
            while (!_shoot) yield return null;
            for (int i = 0; i < bullets; i++) {
                // The slot wraps at firePoints. With firePoints 3, the five offsets are 0.1, 0.3,
                // 0.5, 0.1, 0.3. With firePoints 0 or less, every bullet uses the base offset.
                if(firePoints<=firePointIndex) {
                    firePointIndex = 0;
                }
                // Height of the fire point above the enemy's ground position, passed on to each
                // projectile.
                float entitySize = _firePoint.position.y - _enemyManager.ObjectWorldPosition.CurrentPosition.y;
                Vector2 position = _enemyManager.EnemyController.ViewDirection;
                // The view direction rotated 90° counter-clockwise: (1, 0) gives (0, 1).
                Vector2 normal =  new Vector2(-position.y, _enemyManager.EnemyController.ViewDirection.x);
                Projectile.Instantiate(projectilePrefab, _firePoint.transform.position.ToVector2() + normal * (baseDistance + distanceBetweenBullets * firePointIndex), _attackDirection * projectileSpeed, entitySize, _enemyManager.ObjectWorldPosition.ShadowLevel);
                if (weaponMuzzle != null) {
                    Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(weaponMuzzle, _firePoint.position, _enemyManager.ObjectWorldPosition.ShadowLevel);
                }
                firePointIndex++;
            }
        }
    }
}
