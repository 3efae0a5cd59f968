/*
 * The base asset for enemy ranged attacks. Init binds it to one enemy's EnemyManager and fire
 * point, and subscribes ClipEventReceived to that enemy's animation clip events. Subclasses
 * override Aim, ShootCO, Shoot, Sheathe and UpdateAttackDirection, whose defaults here only wait
 * or do nothing. Subclass code reads _enemyManager and _firePoint, so Init must run first.
 */
using System.Collections;
using UnityEngine;

public class EnemyShootingBehaviour : ScriptableObject
{
    [Header("Projectile")] public GameObject projectilePrefab;
    public GameObject weaponMuzzle;
    public float projectileSpeed;
    public int poolingSize;

    protected CrossingSouls.Entity.Enemies.EnemyManager _enemyManager;

    protected Transform _firePoint;

    protected float _firePointDistance;
    protected Vector2 _targetPosition;
    protected Vector2 _attackDirection;

    public virtual void Init(EnemyShooting enemyShooting, Transform firePoint)
    {
        _enemyManager = (enemyShooting.GetComponentInParent(typeof(CrossingSouls.Entity.Enemies.EnemyManager)) as CrossingSouls.Entity.Enemies.EnemyManager);
        _firePoint = firePoint;
        // The fire point's local x at Init time is kept so a subclass can place the fire point by
        // it after mirroring.
        _firePointDistance = _firePoint.localPosition.x;
        _enemyManager.EnemyAnimation.OnImportantClipEvent -= ClipEventReceived;
        _enemyManager.EnemyAnimation.OnImportantClipEvent += ClipEventReceived;
    }
    
    /// <summary>
    /// OnDisable on a ScriptableObject runs when the asset is unloaded or destroyed. The handler is
    /// removed only if Init has run.
    /// </summary>
    protected virtual void OnDisable()
    {
        if(_enemyManager != null)
            _enemyManager.EnemyAnimation.OnImportantClipEvent -= ClipEventReceived;
    }
    
    protected virtual void ClipEventReceived(string info)
    {
        // Nothing
    }

    public virtual IEnumerator Aim(Transform target, float preparationTime)
    {
        yield return new WaitForSeconds(preparationTime);
    }

    public virtual void UpdateAttackDirection(Transform target)
    {
    }

    public virtual IEnumerator ShootCO()
    {
        yield break;
    }

    public virtual void Shoot()
    {
    }

    public virtual IEnumerator Sheathe(float seconds)
    {
        yield return new WaitForSeconds(seconds);
    }
}
