/*
 * A bomb attack that throws a ParaboleProjectile at where the target stood when Aim ran. Aim
 * stores that position and moves the fire point's local x to the side the sprite faces. Shoot
 * throws at once, while ShootCO first waits for an animation clip event. paraboleMode is passed
 * through to ParaboleProjectile unchanged.
 */
using System.Collections;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

[CreateAssetMenuAttribute(menuName="EnemyShootBehaviours/Enemy Bomb Shoot")]

public class EnemyShootingBehaviourBomber : EnemyShootingBehaviour
{
    [SerializeField] private float paraboleMode;

    private bool _throwBomb;

    protected override void ClipEventReceived(string info)
    {
        // Any clip event string releases the throw.
        _throwBomb = true;
    }

    public override IEnumerator Aim(Transform target, float seconds)
    {
        _targetPosition = target.position;
        _attackDirection = (target.position - _enemyManager.ObjectWorldPosition.ShadowTransform.position).normalized;

        // Makes the sign of the fire point's x match the sign of the sprite's x scale; scale 1
        // with local x -0.3 becomes 0.3. A scale of exactly 0 leaves the fire point as it is.
        if(_enemyManager.ObjectWorldPosition.SpriteRenderer.transform.localScale.x > 0 && _firePoint.transform.localPosition.x < 0)
        {
            _firePoint.transform.localPosition = new Vector3(_firePoint.transform.localPosition.x * -1, _firePoint.transform.localPosition.y, _firePoint.localPosition.z); 
        }
        
        else if(_enemyManager.ObjectWorldPosition.SpriteRenderer.transform.localScale.x < 0 && _firePoint.transform.localPosition.x > 0)
        {
            _firePoint.transform.localPosition = new Vector3(_firePoint.transform.localPosition.x * -1, _firePoint.transform.localPosition.y, _firePoint.localPosition.z); 
        }

        yield return new WaitForSeconds(seconds);
    }
    public override void Shoot()
    {
        if(projectilePrefab != null)
        {
            // entitySize is the fire point's height above the enemy's current position.
            float entitySize = _firePoint.position.y - _enemyManager.ObjectWorldPosition.CurrentPosition.y;

            ParaboleProjectile.Instantiate(projectilePrefab, _firePoint.position, _enemyManager.ObjectWorldPosition.ShadowLevel, entitySize, _targetPosition, projectileSpeed, paraboleMode);
        }
    }

    public override IEnumerator ShootCO()
    {
        // The flag is cleared even when there is no prefab. entitySize is taken before the wait,
        // from where the fire point stood at that moment.
        _throwBomb = false;

        if (projectilePrefab != null)
        {
            float entitySize = _firePoint.position.y - _enemyManager.ObjectWorldPosition.CurrentPosition.y;
            
            while (!_throwBomb)
                yield return null;
            
            ParaboleProjectile.Instantiate(projectilePrefab, _firePoint.position, _enemyManager.ObjectWorldPosition.ShadowLevel, entitySize, _targetPosition, projectileSpeed, paraboleMode);
        }
    }
}
