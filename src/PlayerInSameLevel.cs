/*
 * Checks that an enemy and a character target share a shadow level and that the target's current
 * level is no more than one above the enemy's shadow level.
 */
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.Player;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;

[Category("✫ Crossing Souls")]
[Description("Check if there aren't walls between me and a given target")]
public class PlayerInSameLevel : ConditionTask<EnemyManager> {
    protected PlayerWorldPosition _targetPos;
    public BBParameter<CharacterManager> currentCharacterTarget;

    protected override string OnInit() {
        // The target is read once at init, so a later change to currentCharacterTarget is not
        // seen.
        _targetPos = currentCharacterTarget.value.Parent.PlayerWorldPosition;
        return base.OnInit();
    }

    protected override bool OnCheck() {
        // With enemy shadow level 1, target current levels up to 2 pass.
        return _targetPos.ShadowLevel == agent.ObjectWorldPosition.ShadowLevel &&
               _targetPos.CurrentLevel <= agent.ObjectWorldPosition.ShadowLevel + 1;
    }
}
