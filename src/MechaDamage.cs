/*
 * Mecha boss damage that counts hits, not health. OnEnable takes the maximum and starting count
 * from the blackboard's "Hits". Each TakeDamage lowers "_currentHits" by one, whatever the
 * attack's damage, then notifies the AI, flashes the sprite and refreshes the health bar.
 */
using UnityEngine;
using CrossingSouls.Combat;

public class MechaDamage : BossDamage
{
	public MechaDamage () {}
    protected override void Awake()
    {
        base.Awake();

    }
    protected override void OnEnable()
    {
        CurrentHealth = _maxHealth = (float)_enemyManager.AI.blackboard.GetVariable("Hits").value;
        _enemyName = (string)_enemyManager.AI.blackboard.GetVariable("Enemy Name").value;
    }

    public override void TakeDamage(AttackInfo attackInfo)
    {
        if (!enabled)
        {
            return;
        }
        // With "Hits" set to 5, the fifth hit brings the count to 0.
        CurrentHealth = (float)_enemyManager.AI.blackboard.GetVariable("_currentHits").value - 1;
        _enemyManager.AI.blackboard.SetValue("_currentHits", CurrentHealth);
        _enemyManager.AI.SendEvent("Taken Damage");
        UpdateSprite(attackInfo);
        UpdateHealthBar();
    }
}
