/*
 * A melee behaviour that arcs the enemy toward the target transform over horizontalPushTime,
 * rather than along a direction with a force. Its other overrides only call the base.
 */
using System.Collections;
using UnityEngine;
using CrossingSouls;

[CreateAssetMenu(menuName= "Enemy Melee Behaviour/Enemy Melee Parabole Dasher")]
public class EnemyMeleeParaboleDasher : EnemyMeleeBehaviour
{
    public override void Init(CrossingSouls.Entity.Enemies.EnemyMelee enemyMelee)
    {
        base.Init(enemyMelee);
    }
    
    public override void ConfigureAttack(Transform target)
    {
        base.ConfigureAttack(target);
    }

    public override void UpdateAttackDirection(Transform target)
    {
        base.UpdateAttackDirection(target);
    }

    public override IEnumerator Attack(Transform target, CSRigidbody.CollisionTypes collision)
    {
        // The wait ends only when the callback passed to AddParaboleForce runs. WallDetected and
        // ResetBehaviour set the base field, not this local.
        bool pushFinished = false;

        _enemyManager.EnemyController.CSRigidbody.AddParaboleForce(target, attackInfo.AttackOptions.horizontalPushTime, 1f,
            collision, () =>
            {
                pushFinished = true;
            }, null);

        while (!pushFinished) yield return null;
    }
}
