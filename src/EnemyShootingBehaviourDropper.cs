/*
 * Drops several projectiles around a position stored when aiming. Aim records where the target was
 * and then waits. ShootCO spawns projectilesNumber droppable projectiles at random points between
 * minRange and maxRange around that stored position, spaced timeBetweenProjectiles apart. Each
 * point is re-rolled until it lies at least distanceBetweenProjectiles from the previous one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CrossingSouls.Entity.Enemies;

[CreateAssetMenu(menuName = "EnemyShootBehaviours/Enemy Droppable Projectile")]
public class EnemyShootingBehaviourDropper : EnemyShootingBehaviour {
    
    public float minRange;
    public float maxRange;
    public int projectilesNumber;
    public float timeBetweenProjectiles;
    public float distanceBetweenProjectiles;
    
    
    public override IEnumerator Aim(Transform target, float seconds) {
        // Only the position is stored, so later target movement does not change where the
        // projectiles fall.
        _targetPosition = target.position;
        yield return new WaitForSeconds(seconds);

    }
    public override IEnumerator ShootCO() {
        // The first random point only serves as the "previous" point for the spacing check of the
        // first projectile.
        Vector2 position = Utils.RandomPositionArroundCenter(_targetPosition, minRange, maxRange);
        for (int i = 0; i < projectilesNumber; i++) {
            Vector2 newPosition = Utils.RandomPositionArroundCenter(_targetPosition, minRange, maxRange);
            // A spacing of 0 turns the check off, so every point is accepted on the first roll.
            while(Vector2.Distance(newPosition, position)<distanceBetweenProjectiles && distanceBetweenProjectiles!=0) {
                newPosition = Utils.RandomPositionArroundCenter(_targetPosition, minRange, maxRange);
            }
            position = newPosition;
            if (projectilePrefab != null) {
                DroppableProjectile projectile = DroppableProjectile.Instantiate(projectilePrefab, newPosition, _enemyManager.ObjectWorldPosition.ShadowLevel);
                projectile.PauseGravity(0.5f);
            }
            if (weaponMuzzle != null) {
                // The muzzle effect spawns at the fire point, not at the drop position.
                Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(weaponMuzzle, _firePoint.position, _enemyManager.ObjectWorldPosition.ShadowLevel);
            }
            yield return new WaitForSeconds(timeBetweenProjectiles);
        }
    }
}
