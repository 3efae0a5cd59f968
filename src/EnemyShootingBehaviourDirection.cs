/*
 * Fires one projectile in a fixed direction set in the inspector, whatever the target is.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using CrossingSouls.Combat;

[CreateAssetMenuAttribute(menuName="EnemyShootBehaviours/EnemyDirectionShoot")]

public class EnemyShootingBehaviourDirection : EnemyShootingBehaviour
{
    public Vector2 attackDirection;

    /// <summary>
    /// Only waits; nothing is aimed.
    /// </summary>
    public override IEnumerator Aim(Transform target, float preparationTime)
    {
        yield return new WaitForSeconds(preparationTime);
    }

    public override IEnumerator ShootCO()
    {
        // Unlike the aimed behaviours, this fires at once without waiting for a clip event.
        // attackDirection is not normalized, so its length scales the speed.
        if (projectilePrefab != null)
        {
            // The shadow height is the fire point's height above the enemy's current position.
            float shadowHeight = _firePoint.position.y - _enemyManager.ObjectWorldPosition.CurrentPosition.y;

            Projectile.Instantiate(projectilePrefab, _firePoint.position,
                    attackDirection * projectileSpeed, shadowHeight, _enemyManager.ObjectWorldPosition.ShadowLevel);
                
            if(weaponMuzzle != null)
                Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(weaponMuzzle, _firePoint.position, _enemyManager.ObjectWorldPosition.ShadowLevel);
        }

        // The final yield makes the coroutine last one frame after firing.
        yield return null;
    }

    public override IEnumerator Sheathe(float seconds)
    {
        yield return new WaitForSeconds(seconds);
    }
}
