/*
 * Sprays bullets at random angles once the shoot animation event arrives. After ClipEventReceived,
 * ShootCO fires bullets shots 0.05 s apart. Each shot rotates the fire point to the negated random
 * angle and sends the projectile along the rotated x axis.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls.Player;

[CreateAssetMenu (menuName = "EnemyShootBehaviours/Sarducci Random Shot")]
public class SarducciRandomShootingBehaviour : EnemyShootingBehaviour {

    public int maxAngle = 180;
    public int minAngle;
    public int bullets;

    private bool _shoot;

    protected override void ClipEventReceived(string info) {
        _shoot = true;
    }

    public override IEnumerator ShootCO() {
        if (projectilePrefab != null) {
            _shoot = false;
            while (!_shoot) yield return null;
            for (int i = 0; i < bullets; i++) {
                // minAngle and maxAngle are ints, so the int overload is used and maxAngle is
                // excluded: the defaults give 0 to 179.
                float angle = Random.Range(minAngle, maxAngle);
                {
                    float entitySize = _firePoint.position.y - _enemyManager.ObjectWorldPosition.CurrentPosition.y;
                    // Negating the angle turns clockwise. Angle 90 rotates (1, 0) to (0, -1), so
                    // the defaults cover the lower half. The rotation stays on the fire point
                    // after shooting.
                    _firePoint.transform.rotation = Quaternion.Euler(0, 0, -angle);
                    Projectile.Instantiate(projectilePrefab, _firePoint.position.ToVector2(), _firePoint.transform.rotation * new Vector3(1, 0) * projectileSpeed, entitySize, _enemyManager.ObjectWorldPosition.ShadowLevel);
                    if (weaponMuzzle != null) {
                        Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(weaponMuzzle, _firePoint.position, _enemyManager.ObjectWorldPosition.ShadowLevel);
                    }
                    yield return new WaitForSeconds(0.05f);
                }
            }
        }
    }
}
