/*
 * Waits for the agent's wall-detection event rather than polling: OnCheck always returns false,
 * and the subscribed handler reports true through YieldReturn whenever a hit arrives with its
 * ignored flag false.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using CrossingSouls;
using UnityEngine;

[Category("✫ Crossing Souls")]
public class CheckWallDetection : ConditionTask<CSRigidbody> {
    
    protected override string OnInit() {
        
        // Removing before adding keeps a single subscription if OnInit runs again.
        agent.OnWallDetection -= OnWallDetectionHandler;
        agent.OnWallDetection += OnWallDetectionHandler;
        return null;
    }
    protected override bool OnCheck() {
        return false;
    }

    protected override void OnDisable() {
        base.OnDisable();
        agent.OnWallDetection -= OnWallDetectionHandler;
    }

    private void OnWallDetectionHandler(Collider2D colliderHit, bool ignored) {
        if(!ignored)
            YieldReturn(true);

    }
}
