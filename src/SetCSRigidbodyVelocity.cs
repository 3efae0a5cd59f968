/*
 * Sets the agent's velocity once, aimed at the target with magnitude speed; a target at the
 * agent's position gives zero velocity.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using CrossingSouls;

public class SetCSRigidbodyVelocity : ActionTask<CSRigidbody> {

    public BBParameter<CSRigidbody.CollisionTypes> collisions;

    public BBParameter<Transform> target;
    public BBParameter<float> speed;
    
    Vector2 velocity;
    
    protected override void OnExecute() {
        velocity = (Utils.ToVector2(target.value.position) - agent.CurrentPosition).normalized * speed.value;
        agent.SetVelocity(velocity, collisions.value);
        EndAction(true);
    }
}
