/*
 * Runs an enemy's ranged attack in three yielded steps, Aim, Shoot and Sheathe, each handing off
 * to a cloned shooting behaviour chosen by index. Aim and Shoot also wait for the Animator to
 * enter its Preparation or Recuperation state, which LateUpdate reports by raising flags;
 * ignoreAnimation skips those waits. The last aimed position is kept for an editor gizmo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrossingSouls.Entity.Enemies;

[RequireComponent(typeof(SpriteRenderer))]
public class EnemyShooting : MonoBehaviour 
{
	public bool ignoreAnimation;
	protected List<EnemyShootingBehaviour> _shootBehaviour = new List<EnemyShootingBehaviour>();
	/// <summary>
	/// Each entry pairs a behaviour template with its fire point, and list order defines shootType.
	/// </summary>
	public List<ShootBehaviour> shootBehaviours;
	protected EnemyManager _enemyManager;
	protected Coroutine _lastCoroutine;
	protected bool _attackReady;
	protected bool _attackFinished;
    private Vector2 targetPosition = Vector2.zero;

	void Awake()
	{
		this._enemyManager = GetComponentInParent(typeof(EnemyManager)) as EnemyManager;

		// Clones each template and binds it to this component and its fire point before it is
		// used.
		this.shootBehaviours.ForEach(e =>
		{
			var behaviour = Instantiate(e.behaviour);
			behaviour.Init(this, e.firePoint);
			_shootBehaviour.Add(behaviour);
		});
	}

	void LateUpdate()
	{
		if (GameManager.State == GameManager.States.Playing)
		{
			// Unlike the melee version, the flag is raised as soon as the tagged state is current,
			// without waiting for it to finish.
			if (this._enemyManager.EnemyAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsTag("Preparation"))
			{
				this._attackReady = true;
			}
			else if (this._enemyManager.EnemyAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsTag("Recuperation"))
			{
				this._attackFinished = true;
			}
		}
	}

	public void ResetBehaviour()
	{
		if (this._lastCoroutine != null)
		{
			StopCoroutine(this._lastCoroutine);
		}
		
		StopAllCoroutines();

		this._lastCoroutine = null;
		this._attackReady = true;
		this._attackFinished = true;
		this._enemyManager.EnemyAnimation.ToggleAttacking(false, 0);
	}

	public IEnumerator Aim(Transform target, float preparationTime, int shootType = 0, int attackNumber = -1)
	{
		this._attackReady = false;
        this.targetPosition = target.position;
        // With attackNumber left at -1, the animation number follows shootType, so shootType 1
        // plays animation 1.
        attackNumber = attackNumber != -1 ? attackNumber : shootType;
        // Flips the sprite toward the target, measured from the enemy's current position, before
        // the animation starts.
        var targetDirection = (Utils.ToVector2(target.position) - _enemyManager.ObjectWorldPosition.CurrentPosition).normalized;
        _enemyManager.EnemyAnimation.UpdateFlip(targetDirection);
		this._enemyManager.EnemyAnimation.ToggleAttacking(true, attackNumber);
		
		while (this._attackReady == false && !ignoreAnimation)
		{
			yield return null;
		}

        yield return this._lastCoroutine = StartCoroutine(this._shootBehaviour[shootType].Aim(target, preparationTime));
	}
    public void UpdateAttackDirection(Transform target, int shootType = 0)
    {
        this.targetPosition = target.position;
        var targetDirection = (Utils.ToVector2(target.position) - _enemyManager.ObjectWorldPosition.CurrentPosition).normalized;
		_enemyManager.EnemyAnimation.UpdateFlip(targetDirection);
        this._shootBehaviour[shootType].UpdateAttackDirection(target);
    }

    public IEnumerator Shoot(int shootType = 0)
	{
		this._attackFinished = false;
        this._enemyManager.EnemyAnimation.Attack("Attack");

        yield return this._lastCoroutine = StartCoroutine(this._shootBehaviour[shootType].ShootCO());

		// The shot ends once the Recuperation state has been entered after the behaviour's shot
		// coroutine returns.
		while (this._attackFinished == false && !ignoreAnimation)
		{
			yield return null;
		}
	}

	public IEnumerator Sheathe(float seconds, int shootType = 0)
	{
        this._enemyManager.EnemyAnimation.ToggleAttacking(false, shootType);

        yield return this._lastCoroutine = StartCoroutine(this._shootBehaviour[shootType].Sheathe(seconds));
	}

    private void OnDrawGizmos()
    {
        // Vector2.zero doubles as "no target yet", so nothing is drawn before the first Aim or
        // UpdateAttackDirection.
        if (targetPosition != Vector2.zero)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(targetPosition, new Vector3(1, 1, 1));
			Gizmos.DrawLine(this._enemyManager.ObjectWorldPosition.CurrentPosition, targetPosition);
        }
    }
}
