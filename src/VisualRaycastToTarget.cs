/*
 * Tests for a clear sight line from the enemy's shadow position to a target, with the raycast
 * result cached for skipTime seconds of real time so many checks per second cost one trace.
 */
using CrossingSouls.Entity.Enemies;
using CrossingSouls.TileDev;
using ParadoxNotion.Design;
using UnityEngine;

using NodeCanvas.Framework;

[Category("✫ Crossing Souls")]
[Description("Check if there aren't walls between me and a given target")]
public class VisualRaycastToTarget : ConditionTask<EnemyManager> {
    [SerializeField]
    [BlackboardOnly]
    public BBParameter<Transform> target;
    public BBParameter<LayerMask> unityLayerMask;
    public BBParameter<string> tk2dLayer;

    private float lastCheckTime;
    private bool lastValue;

    TileManager _tileManager;

    public float skipTime = 0.5f;

    protected override string OnInit() {
        _tileManager = UnityEngine.Object.FindObjectOfType(typeof(TileManager)) as TileManager;
        return base.OnInit();
    }

    protected override void OnEnable() {
        base.OnEnable();

    }

    protected override bool OnCheck() {

        // Real time ignores Time.timeScale; until skipTime seconds after startup, the cached
        // default of false is returned.
        if (Time.realtimeSinceStartup > lastCheckTime + skipTime) {
            lastCheckTime = Time.realtimeSinceStartup;
            lastValue = Tk2dPhysics.SignOfView(_tileManager, agent.EnemyController.ObjectWorldPosition.ShadowTransform.position, target.value.position, agent.EnemyController.ObjectWorldPosition.ShadowLevel, unityLayerMask.value, tk2dLayer.value);
        }
        return lastValue;
    }
}
