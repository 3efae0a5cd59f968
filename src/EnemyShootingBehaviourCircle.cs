/*
 * A ring attack that spawns bulletNum stationary projectiles around the fire point during Aim and
 * launches them all together in ShootCO. The projectiles and their pending velocities sit in the
 * projectiles list between the two calls, so ShootCO acts only on what earlier Aim calls added.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(menuName= "EnemyShootBehaviours/EnemyCircleShoot")]
public class EnemyShootingBehaviourCircle : EnemyShootingBehaviour
{
    [SerializeField, Range(0,360)] private float startAngle;
    [SerializeField, Range(0,360)] private float gapAngle;
    [SerializeField] private float offSet;
    [SerializeField] private int bulletNum = 8;
    
    List<KeyValuePair<Projectile, Vector2>> projectiles = new List<KeyValuePair<Projectile, Vector2>>();
    
    
    public override  IEnumerator Aim(Transform target, float seconds)
    {
        _targetPosition = target.position;

        // Spawns are spread over the given seconds: 1 second and 8 bullets give 0.125 s between
        // spawns, plus one extra wait at the end, 1.125 s in all.
        float timeIteration = seconds / bulletNum;
        Vector3 basePosition = _firePoint.localPosition;
        for (int i = 0; i < bulletNum; i++)
        {
            float angle = startAngle + (gapAngle * i);
            float angleInRadians = angle * Mathf.Deg2Rad;
            // Angle 0 puts the spawn offSet above the fire point, and larger angles turn
            // counter-clockwise; with offSet 1, angle 90 puts it 1 unit to the left.
            float x = basePosition.x - offSet * Mathf.Sin (angleInRadians);
            float y = basePosition.y + offSet * Mathf.Cos (angleInRadians);
            _firePoint.localPosition = new Vector3(x, y, basePosition.z);
            _firePoint.localEulerAngles = new Vector3(_firePoint.localEulerAngles.x, _firePoint.localEulerAngles.y, angle);
           
            Projectile proj = Projectile.Instantiate(projectilePrefab, (Vector2)_firePoint.position, Vector2.zero, _enemyManager.ObjectWorldPosition.EntitySize + 0.2f, _enemyManager.ObjectWorldPosition.ShadowLevel);
            // The position is restored right after spawning, but the rotation set above stays and
            // is read for the velocity.
            _firePoint.localPosition = basePosition;
            // The projectile's timed disable is switched off so it does not vanish while waiting
            // to launch; ShootCO turns it back on.
            proj.RotateRenderers(Quaternion.FromToRotation(Vector3.right, _firePoint.transform.rotation * Vector2.up * projectileSpeed));
            (proj.gameObject.GetComponent(typeof(DisableGameObjectAfterSeconds)) as DisableGameObjectAfterSeconds).enabled = false;
            // The stored velocity points along the same rotated up vector used to orient the
            // renderers.
            projectiles.Add(new KeyValuePair<Projectile, Vector2>(proj,_firePoint.transform.rotation * Vector2.up * projectileSpeed));
            yield return new WaitForSeconds(timeIteration);
        }
        yield return new WaitForSeconds(timeIteration);
    }

    public override IEnumerator ShootCO()
    {
        foreach (var pair in projectiles)
        {
            pair.Key.SetVelocity(pair.Value);
            (pair.Key.gameObject.GetComponent(typeof(DisableGameObjectAfterSeconds)) as DisableGameObjectAfterSeconds).enabled = true;
        }

        // Clearing the list lets the next Aim build a fresh ring.
        projectiles.Clear();
        yield break;
    }
}
