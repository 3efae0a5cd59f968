/*
 * Passes when the target lies within half of viewAngle on either side of the enemy's view
 * direction and a sight test from the enemy's shadow position reaches it.
 */
using CrossingSouls.Entity.Enemies;
using CrossingSouls.TileDev;
using ParadoxNotion.Design;
using UnityEngine;

using NodeCanvas.Framework;

[Category("✫ Crossing Souls")]
[Description("Check if there aren't walls between me and a given target within angle")]
public class VisualRaycastToTargetWithinAngle : ConditionTask<EnemyManager> {
    [BlackboardOnly]
    [SerializeField]
    public BBParameter<Transform> target;
    public BBParameter<LayerMask> unityLayerMask;
    public BBParameter<string> tk2dLayer;

    TileManager _tileManager;

    public float viewAngle = 90;

    protected override string OnInit() {
        _tileManager = UnityEngine.Object.FindObjectOfType(typeof(TileManager)) as TileManager;

        return base.OnInit();
    }

    protected override void OnEnable() {
        base.OnEnable();

    }

    protected override bool OnCheck() {

        // Despite its name, the vector points from the enemy to the target.
        Vector2 vectorTargetToMe = target.value.position.ToVector2() - agent.EnemyController.ObjectWorldPosition.CurrentPosition;
        float angleBetween = Vector2.Angle(agent.EnemyController.ViewDirection, vectorTargetToMe);

        // The angle test runs first and skips the trace when it fails; viewAngle 90 allows 45
        // degrees either side.
        return angleBetween <= viewAngle / 2 &&
            Tk2dPhysics.SignOfView(_tileManager, agent.EnemyController.ObjectWorldPosition.ShadowTransform.position, target.value.position, agent.EnemyController.ObjectWorldPosition.ShadowLevel, unityLayerMask.value, tk2dLayer.value);
    }
}
