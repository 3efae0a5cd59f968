/*
 * Keeps a boss's health on its AI blackboard. OnEnable reads "Health" as both maximum and current
 * health, and reads "Enemy Name". TakeDamage reloads "_currentHealth" from the blackboard, hands
 * the hit to the base damage logic, then sends the AI a "Taken Damage" event. HandleDamage runs
 * the accepted-attack callback, UpdateHealth, the flash, the sound and an optional push, in that
 * order. UpdateHealth writes the new value back to the blackboard and hides the HUD health bar at
 * zero.
 */
using UnityEngine;
using CrossingSouls.Combat;
using CrossingSouls.HUD;
using CrossingSouls.Entity.Enemies;

public class BossDamage : EnemyDamage
{
	public BossDamage () {}

    protected override void OnEnable()
    {
        // This runs on each enable, so re-enabling the boss refills current health to the
        // blackboard maximum.
        CurrentHealth = _maxHealth = (float)_enemyManager.AI.blackboard.GetVariable("Health").value;
        _enemyName = (string)_enemyManager.AI.blackboard.GetVariable("Enemy Name").value;
    }

    protected override void OnDisable()
    {
        HUDController.EnemyHealth.Hide();
    }
    private void Start()
    {
        if (showHealthBar)
        {
            UpdateHealthBar();
        }
    }

    public override void TakeDamage(AttackInfo attackInfo)
    {
        if (!enabled)
        {
            return;
        }
        // Reloading first means health starts from whatever the AI graph currently holds, not from
        // the last value cached here.
        CurrentHealth = (float)_enemyManager.AI.blackboard.GetVariable("_currentHealth").value;
        base.TakeDamage(attackInfo);
        _enemyManager.AI.SendEvent("Taken Damage");
    }
    protected override void HandleDamage(AttackInfo attackInfo)
    {

        if (attackInfo.OnAttackAccepted != null)
        {
            attackInfo.OnAttackAccepted(_enemyManager.ObjectWorldPosition, attackInfo);
        }

        UpdateHealth(attackInfo);
        UpdateSprite(attackInfo);
        PlayDamageSound();
        if (applyPush)
        {
            ApplyPush(attackInfo);
        }
    }

    protected override void UpdateHealth(AttackInfo attackInfo)
    {
        DamageOptions damageOption = attackInfo.DamageOptions;

        if (damageOption.damageType == DamageTypes.Fixed)
        {
            CurrentHealth = CurrentHealth - attackInfo.DamageOptions.damageOnHit;
        }
        else
        {
            // A non-fixed damage value is a fraction of maximum health: with _maxHealth 200 and
            // damageOnHit 0.1, each hit removes 20.
            CurrentHealth = CurrentHealth - (_maxHealth * attackInfo.DamageOptions.damageOnHit);
        }
        _enemyManager.AI.blackboard.SetValue("_currentHealth", CurrentHealth);
        UpdateHealthBar();
        if (CurrentHealth <= 0)
        {
            HUDController.EnemyHealth.Hide();
        }
    }

    protected override void UpdateSprite(AttackInfo attackInfo)
    {
        Utils.Flash(_myMaterial, this);
    }
}
