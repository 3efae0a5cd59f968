/*
 * A melee attack set up as an asset and bound to one enemy by Init. Init also subscribes to the
 * enemy's wall detection and animation clip events. ConfigureAttack and UpdateAttackDirection set
 * attackInfo from the target's offset to the enemy's shadow. Attack pushes the enemy and waits on
 * _pushFinished, a flag that the push callback, WallDetected or ResetBehaviour can set to end the
 * wait. All members read _enemyManager, so Init must run first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using CrossingSouls;
using CrossingSouls.Combat;

public class EnemyMeleeBehaviour : ScriptableObject
{
    [SerializeField] private bool shakeCameraOnAttack = false;
    [SerializeField] private Com.LuisPedroFonseca.ProCamera2D.ShakePreset shakePreset;
    [SerializeField] private bool vibrateOnAttack = false;
    [SerializeField] private CrossingSouls.VibrationPreset vibration;
    public AttackInfo attackInfo;

    protected CrossingSouls.Entity.Enemies.EnemyManager _enemyManager;

    protected HitboxOptions _hitboxOptions;
    protected bool _pushFinished;

    public virtual void Init(CrossingSouls.Entity.Enemies.EnemyMelee enemyMelee)
    {
        _enemyManager = enemyMelee.GetComponentInParent(typeof(CrossingSouls.Entity.Enemies.EnemyManager)) as CrossingSouls.Entity.Enemies.EnemyManager;
        _hitboxOptions = enemyMelee.hitboxOptions;

        // Removing the handlers before adding them keeps a repeated Init from registering them
        // twice.
        _enemyManager.EnemyController.CSRigidbody.OnWallDetection -= WallDetected;
        _enemyManager.EnemyController.CSRigidbody.OnWallDetection += WallDetected;

        _enemyManager.EnemyAnimation.OnImportantClipEvent -= OnSmashHandler;
        _enemyManager.EnemyAnimation.OnImportantClipEvent += OnSmashHandler;
    }

    /// <summary>
    /// Unity calls OnDestroy on a ScriptableObject when it is destroyed. The handlers are removed
    /// only if Init has run.
    /// </summary>
    void OnDestroy()
    {
        if (_enemyManager != null)
        {
            _enemyManager.EnemyController.CSRigidbody.OnWallDetection -= WallDetected;
            _enemyManager.EnemyAnimation.OnImportantClipEvent -= OnSmashHandler;
        }
    }

    public virtual void ResetBehaviour()
    {
        _enemyManager.EnemyController.CSRigidbody.CancelAllForces();

        // Setting the flag ends the wait loop of any Attack coroutine in progress.
        _pushFinished = true;
    }

    public virtual void ConfigureAttack(Transform target)
    {
        // The direction is the raw offset and is not normalized.
        Vector2 direction = target.position - _enemyManager.ObjectWorldPosition.ShadowTransform.position;
        attackInfo.ConfigureAttack(_enemyManager.ObjectWorldPosition, direction);
    }

    public virtual void UpdateAttackDirection(Transform target)
    {
        attackInfo.AttackDirection = (target.position - _enemyManager.ObjectWorldPosition.ShadowTransform.position);
    }

    /// <summary>
    /// Pushes along AttackDirection with the force and time from AttackOptions, then yields each
    /// frame until _pushFinished is set.
    /// </summary>
    public virtual IEnumerator Attack(Transform target, CSRigidbody.CollisionTypes collision)
    {
        _pushFinished = false;

        _enemyManager.EnemyController.CSRigidbody.AddHorizontalForce(attackInfo.AttackDirection, attackInfo.AttackOptions.horizontalPushForce,
            attackInfo.AttackOptions.horizontalPushTime, collision, ()=>
        {
            _pushFinished = true;
        });
        
        while (!_pushFinished) yield return null;
    }

    protected virtual void WallDetected(Collider2D colliderHit, bool hitIgnored)
    {
        // Only walls that are not ignored, hit while the animator's Attacking bool is set, stop
        // the push. The attack animation is interrupted only if the current state on layer 0 is
        // tagged Attack.
        if (!hitIgnored && _enemyManager.EnemyAnimation.Animator.GetBool("Attacking")) 
        {
            _enemyManager.EnemyController.CSRigidbody.CancelAllForces();
            _pushFinished = true;
            
            if (_enemyManager.EnemyAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsTag("Attack"))
            {
                _enemyManager.EnemyAnimation.InterruptAttack();
            }
        }
    }
    
    protected virtual void OnSmashHandler(string info)
    {
        // Only the Shake Camera clip event acts here, and vibration happens only together with a
        // shake.
        if (info == "Shake Camera" && shakeCameraOnAttack && shakePreset != null)
        {
            GameManager.CSCamera.Shake(shakePreset);
            if (vibrateOnAttack) GameManager.InputDeviceController.Vibrate(vibration);
        }
    }
}
