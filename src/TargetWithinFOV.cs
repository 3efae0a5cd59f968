/*
 * Passes when the direction from the enemy's shadow position to the target lies within half the
 * field of vision around the enemy's view direction, on either side.
 */
using CrossingSouls.Entity.Enemies;
using UnityEngine;

using NodeCanvas.Framework;
using ParadoxNotion.Design;
using CrossingSouls;

[Category("✫ Crossing Souls")]
[Description("Check if a given target is within a given field of vision")]
public class TargetWithinFOV : ConditionTask<EnemyManager> {
    [BlackboardOnly]
    [SerializeField]
    public BBParameter<Transform> target;
    public BBParameter<float> fieldOfVision;

    protected override bool OnCheck() {
        return IsTargetWithinFOV();
    }

    bool IsTargetWithinFOV() {
        Vector2 deltaPos = target.value.position - agent.EnemyController.ObjectWorldPosition.ShadowTransform.position;
        float angleBetween = Vector2.Angle(deltaPos, agent.EnemyController.ViewDirection);

        // Vector2.Angle is unsigned, so fieldOfVision 90 accepts up to 45 degrees left or right.
        return angleBetween <= fieldOfVision.value * 0.5f;
    }







}
