/*
 * A homing projectile taken from the pool by Instantiate, which sets its target, starting angle,
 * base direction and speed. Each frame, Update slerps the heading toward the target with a turn
 * rate that keeps growing, and sets the velocity from that heading. The rocket explodes once it is
 * within distanceToTarget. When autoDisableTime is set, a timer started on enable flashes the
 * sprite three times and then explodes it. Wall detection also calls Explode.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls.Combat;
using CrossingSouls;

public class RocketProjectile : Projectile {

    [SerializeField]
    [Header("Rocket Projectile Setup")]
    float maxSpeedRotation;
    [SerializeField]
    float distanceToTarget;

    //Cache Components
    Transform _target;        
    Vector2 _velocity;
    Quaternion _currentAngle;
    Material _material;

    //variables
    float _speed;       
    float _lastTurn;
    float _rotationSpeed = 1;   
    bool exploded;

    protected override void Awake()
    {
        base.Awake();
        _material = (transform.FindChild("Sprite").GetComponent(typeof(ParticleSystemRenderer)) as ParticleSystemRenderer).material;
    }

    protected override void OnEnable()
    {
        // Removing before adding keeps a single handler when a pooled rocket is enabled again.
        _csRigidbody.OnWallDetection -= Explode;
        _csRigidbody.OnWallDetection += Explode;

        if (returnable||interactuable)
        {
            if (_interactiveArea != null && !_interactiveArea.enabled)
            {
                _interactiveArea.enabled = true;
            }
        }

        if (autoDisableTime > 0)
        {
            // With autoDisableTime 10, the flashing starts at 4 s; ExplodeCO then flashes at 6.4
            // s, 7.6 s and 8.2 s and explodes at 8.8 s.
            StartCoroutine(new WaitForSecondsWithAction(autoDisableTime * 0.4f, () =>
            {
                StartCoroutine(ExplodeCO());
            }));            
        }
        // Reset on each enable so a reused rocket starts again with the slow initial turn rate.
        _rotationSpeed = 1;
        _lastTurn = 0;
        exploded = false;
    }

    void Update()
    {
        if (!exploded && Vector2.Distance(_target.position, transform.position.ToVector2()) > distanceToTarget)
        {            
            // The heading is measured from the shadow transform, while the distance check above
            // uses the object's own transform.
            Vector2 diference = _target.position.ToVector2() - _objectWorldPosition.ShadowTransform.position.ToVector2();
            float rotationAngle = 0;
            rotationAngle = Mathf.Atan2(diference.y, diference.x) * Mathf.Rad2Deg;

            // When the base direction points left, the angle is turned by 180 degrees, because the
            // rotation is applied to that leftward vector.
            if(_velocity.x == -1)
            {
                rotationAngle += 180;
            }

            _currentAngle = Quaternion.Slerp(_currentAngle, Quaternion.Euler(0, 0, rotationAngle), Time.deltaTime* _rotationSpeed);            
            // The base direction is rotated by the current angle and scaled by speed to give the
            // new velocity.
            SetVelocity(_currentAngle*_velocity* _speed);                       
            if(_rotationSpeed < maxSpeedRotation) 
            {
                // The increment grows by deltaTime squared times 50, so the turn rate speeds up
                // over time; at 60 fps each frame adds about 0.014 to the increment. Growth stops
                // once the rate reaches maxSpeedRotation.
                _lastTurn += Time.deltaTime* Time.deltaTime * 50;
                _rotationSpeed += _lastTurn;
            }
        }else
        {
            // Setting the flag also makes ExplodeCO skip its sequence, but only if it has not
            // started yet, since it checks the flag at its start.
            exploded = true;
            Explode();
        }
    }    

    IEnumerator ExplodeCO() {
        if (!exploded)
        {
            var timer = autoDisableTime * 0.6f;

            yield return new WaitForSeconds(timer * 0.4f);
            Utils.Flash(_material, this);

            yield return new WaitForSeconds(timer * 0.2f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(timer * 0.1f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(timer * 0.1f);
            Explode();
        }
    }

    /// <summary>
    /// Ignores the hit arguments: every call, including from wall detection, plays the effects and
    /// disables the projectile.
    /// </summary>
    public override void Explode(Collider2D colliderHit = null, bool hitIgnored = false) {
        CancelInvoke();        
        ExplodeVisualEffects();
        DisableProjectile();
    }

    public static RocketProjectile Instantiate(GameObject prefab, Vector3 position, Vector2 velocity, float speed, Transform target, Quaternion angle, float shadowOffset, int level, AttackInfo.AttackInfoDelegate OnAttackAccepted = null)
    {
        var projectile = PrefabPoolingManager.Instance.GetPooledPrefab(prefab, position, level).GetComponent<RocketProjectile>();
        projectile._objectWorldPosition.EntitySize = shadowOffset;
        // Assigned on every fetch, so a null argument clears any callback left from an earlier
        // use.
        projectile.attackInfo.OnAttackAccepted = OnAttackAccepted;
        projectile._target = target;
        projectile._currentAngle = angle;
        projectile._velocity = velocity;
        projectile._speed = speed;        
        return projectile;
    }

}
