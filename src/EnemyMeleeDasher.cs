/*
 * A melee behaviour that dashes to the spot where the target stood when ConfigureAttack ran. It
 * does not follow the target or use AttackDirection for the distance.
 */
using System.Collections;
using UnityEngine;
using CrossingSouls;

[CreateAssetMenu(menuName= "Enemy Melee Behaviour/Enemy Melee Dasher")]

public class EnemyMeleeDasher : EnemyMeleeBehaviour
{
    [SerializeField] private float distanceModifier = 0;
    
    private Vector2 targetPosition;

    public override void ConfigureAttack(Transform target)
    {
        base.ConfigureAttack(target);

        // Only ConfigureAttack records this position; UpdateAttackDirection leaves it unchanged.
        targetPosition = target.position;
    }

    public override void UpdateAttackDirection(Transform target)
    {
        base.UpdateAttackDirection(target);
    }
    
    public override IEnumerator Attack(Transform target, CSRigidbody.CollisionTypes collision)
    {
        _pushFinished = false;

        Vector2 directionToTarget = targetPosition - _enemyManager.ObjectWorldPosition.CurrentPosition;
        float distanceToTarget = directionToTarget.magnitude;
        distanceToTarget += distanceModifier;

        // The two divisions give back horizontalPushTime for any nonzero distance. For example,
        // distance 3 plus modifier 0.5 with push time 0.5 gives velocity 7 and timeNeeded 0.5. The
        // push magnitude is the distance itself, not horizontalPushForce.
        float velocity = distanceToTarget / attackInfo.AttackOptions.horizontalPushTime;
        float timeNeeded = distanceToTarget / velocity;

        _enemyManager.EnemyController.CSRigidbody.AddHorizontalForce(directionToTarget, distanceToTarget, timeNeeded, collision,
        () =>
        {
            _pushFinished = true;
        });

        while (!_pushFinished) yield return null;
    }
}
