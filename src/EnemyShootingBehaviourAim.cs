/*
 * An aimed gun attack that fires a fan of projectiles. Aim works out an angle toward the target
 * relative to the enemy's facing, mirrors the weapon sprite and fire point to match that facing,
 * and tweens the PixelRotation angle to it. ShootCO then waits for any animation clip event and
 * fires bullets spread around that angle from the rotated fire point. Sheathe tweens the angle
 * back to zero. _centerAngle and _shoot carry state between these calls.
 */
using UnityEngine;
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using PixelArtRotation;

[CreateAssetMenu(menuName= "EnemyShootBehaviours/EnemyAimShoot")]
public class EnemyShootingBehaviourAim : EnemyShootingBehaviour
{
    public bool randomOrigin = true;
    
    public int bullets;
    public int firePoints;
    public float angleBetweenBullets;
    public float distanceBetweenBullets;
    public float shadowOffset;

    protected PixelRotation _pixelRotation;
    protected SpriteRenderer _weaponSpriteRenderer;
    protected Vector3 _firePointInitPosition;
    protected Vector3 _weaponInitPosition;
    protected bool _shoot;

    protected int _centerAngle;

    public override void Init(EnemyShooting enemyShooting, Transform firePoint)
    {
        base.Init(enemyShooting, firePoint);

        _pixelRotation = enemyShooting.GetComponent(typeof(PixelRotation)) as PixelRotation;
        _weaponSpriteRenderer = enemyShooting.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
        // The starting local positions are stored so each Aim can reset the weapon and fire point
        // before rotating them.
        _firePointInitPosition = _firePoint.transform.localPosition;
        _weaponInitPosition = _weaponSpriteRenderer.transform.localPosition;
    }
    
    protected override void ClipEventReceived(string info)
    {
        // Any clip event string releases the shot.
        _shoot = true;
    }

    public override IEnumerator Aim(Transform target, float seconds)
    {
        _attackDirection = (target.position - _enemyManager.ObjectWorldPosition.ShadowTransform.position).normalized;

        _enemyManager.EnemyAnimation.UpdateFlip(_attackDirection);
        
        _firePoint.localPosition = _firePointInitPosition;
        // The scale is read after UpdateFlip, so it reflects any flip made there.
        Vector3 scale = _enemyManager.ObjectWorldPosition.SpriteTransform.localScale;
        if (scale.x == 1)
        {
            _weaponSpriteRenderer.transform.localScale = Vector3.one;
            _weaponSpriteRenderer.transform.localPosition = _weaponInitPosition;
            
            // When facing right the angle is measured directly; direction (0.707, 0.707) gives 45.
            _centerAngle = (int)(Mathf.Atan2(_attackDirection.y, _attackDirection.x) * Mathf.Rad2Deg );
        }
        else
        {
            _weaponSpriteRenderer.transform.localScale = new Vector3(-1, 1, 1);
            _weaponSpriteRenderer.transform.localPosition = new Vector3(-_weaponInitPosition.x, _weaponInitPosition.y, _weaponInitPosition.z);
            _firePoint.localPosition = new Vector3(_firePointDistance, _firePoint.transform.localPosition.y, -0.1f);
                        
            // When mirrored, the angle is measured from the left and negated: direction (-0.707,
            // 0.707) gives -(int)(-45) = 45. The cast truncates to whole degrees.
            _centerAngle = -(int)(Mathf.Atan2(-_attackDirection.y, -_attackDirection.x) * Mathf.Rad2Deg );
        }
        
        // Rotates the reset fire point offset about the enemy by the aim angle.
        _firePoint.localPosition = Quaternion.Euler(0, 0, _centerAngle) * _firePoint.localPosition;
        
        if(_pixelRotation != null)
        {
            bool finish = false;
            // The coroutine ends only once the tween completes.
            DOTween.To(() => _pixelRotation.Angle, x => _pixelRotation.Angle = x, _centerAngle, seconds)
                    .OnComplete(()=> finish = true);
            
            while(!finish) yield return null;
        }
        else
        {
            yield return new WaitForSeconds(seconds);
        }
    }

    public override void UpdateAttackDirection(Transform target)
    {
        // Aiming with zero seconds snaps the aim. The coroutine runs on GameManager.Instance
        // because a ScriptableObject cannot start coroutines.
        GameManager.Instance.StartCoroutine(Aim(target, 0));
    }

    public override IEnumerator ShootCO()
    {
        if (projectilePrefab != null)
        {
            // The flag is cleared before waiting, so only a clip event after ShootCO starts fires
            // the bullets.
            _shoot = false;
            
            Vector2 pixelRandom = Vector2.zero;
            if (randomOrigin)
                pixelRandom = Vector2.one * Random.Range(-1, 2) * 0.16f;

            int firePointIndex = 0;
            // The fan is centred by subtracting half the bullet count, rounded down. With centre
            // 30, 15 degrees apart and 3 bullets, baseAngle is 15, and the rotations are 195, 210
            // and 225.
            float baseAngle = _centerAngle - angleBetweenBullets * (int)(bullets / 2f);
            while (!_shoot)
                yield return null;
            for (int i = 0; i < bullets; i++)
            {
                // firePointIndex wraps at firePoints. With 3 bullets and 2 fire points the indices
                // go 0, 1, 0, so the third bullet repeats the first one's angle and offset.
                if(firePoints <= firePointIndex)
                {
                    firePointIndex = 0; 
                }
                
                Vector2 newOffset = Vector2.zero;
                float rotation = 180 + baseAngle + (angleBetweenBullets * firePointIndex);
                float shadowHeight;
                // A shadowOffset of 0 means the shadow height is taken from the fire point's
                // height above the enemy's current position.
                if (shadowOffset == 0)
                    shadowHeight = _firePoint.position.y - _enemyManager.ObjectWorldPosition.CurrentPosition.y;
                else
                    shadowHeight = shadowOffset;
                
                // Multiplying by the sprite's x scale mirrors the angle when the enemy faces left.
                _firePoint.transform.rotation = Quaternion.Euler(0, 0, rotation * _enemyManager.ObjectWorldPosition.SpriteRenderer.transform.localScale.x);

                if (distanceBetweenBullets != 0)
                {
                    Vector2 offsetViewDir = _enemyManager.EnemyController.ViewDirection;
                    // Offsets step along the perpendicular of ViewDirection and are centred on the
                    // middle bullet the same way as the angles.
                    newOffset = new Vector2(-offsetViewDir.y, _enemyManager.EnemyController.ViewDirection.x) * distanceBetweenBullets * (firePointIndex - (int)(bullets / 2f));
                }


                // With x scale 1, rotating (-1, 0) by 180 plus the angle gives a unit vector at
                // that angle, so the added 180 cancels the negated x. The velocity is that vector
                // times projectileSpeed.
                Projectile.Instantiate(projectilePrefab, (_firePoint.transform.position.ToVector2() + pixelRandom + newOffset),
                    (_firePoint.transform.rotation * new Vector2(-_enemyManager.ObjectWorldPosition.SpriteRenderer.transform.localScale.x, 0) * projectileSpeed), 
                    shadowHeight, _enemyManager.ObjectWorldPosition.ShadowLevel);

                if(weaponMuzzle != null)
                    Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(weaponMuzzle, _firePoint.position, _enemyManager.ObjectWorldPosition.ShadowLevel);

                firePointIndex++;
            }
        }
    }

    public override IEnumerator Sheathe(float seconds)
    {
        if (_pixelRotation != null)
        {
            bool finish = false;
            // Tweens back to the rest angle of 0 and waits for the tween to complete.
            DOTween.To(() => _pixelRotation.Angle, x => _pixelRotation.Angle = x, 0, seconds)
                .OnComplete(() => finish = true);

            while (!finish) yield return null;
        }
        else
        {
            yield return new WaitForSeconds(seconds);
        }
    }
}
