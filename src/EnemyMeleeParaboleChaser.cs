/*
 * A melee behaviour that launches the enemy on an arc along AttackDirection, using the push force
 * and time from AttackOptions. Its other overrides only call the base.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using CrossingSouls;

[CreateAssetMenu(menuName= "Enemy Melee Behaviour/Enemy Melee Parabole Chaser")]
public class EnemyMeleeParaboleChaser : EnemyMeleeBehaviour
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
        // This is a local flag, so WallDetected and ResetBehaviour, which set the base
        // _pushFinished, do not end this wait. Only the arc's completion callback does.
        bool pushFinished = false;
        
        // The collision argument is not passed on; the arc is always given Walls.
        _enemyManager.EnemyController.CSRigidbody.AddParaboleForce(attackInfo.AttackDirection, attackInfo.AttackOptions.horizontalPushForce,
            attackInfo.AttackOptions.horizontalPushTime, 1f, CSRigidbody.CollisionTypes.Walls, null, ()=>
            {
                pushFinished = true;
            });

        while (!pushFinished) yield return null;
    }
}
