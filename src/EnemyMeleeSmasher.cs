/*
 * A melee behaviour asset derived from EnemyMeleeSimple, where each override only calls the base.
 * Its attack is the base push, so any difference from Simple comes from serialized settings such
 * as camera shake and vibration.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using CrossingSouls;

[CreateAssetMenu(menuName= "Enemy Melee Behaviour/Enemy Melee Smasher")]
public class EnemyMeleeSmasher : EnemyMeleeSimple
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
        return base.Attack(target, collision);
    }
}
