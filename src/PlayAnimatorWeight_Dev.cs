/*
 * A cutscene action that, on Trigger, plays the named state on the actor's Animator. It sets that
 * layer's weight to 1 and every other layer's to 0, and logs an error when the state is missing.
 */
using UnityEngine;
using CinemaDirector;

[CutsceneItem("CrossingSouls/Animator", "Play Mecanim Animation (Weight) DEV", CutsceneItemGenre.MecanimItem)]
public class PlayAnimatorWeight_Dev : CinemaActorAction
{
    public string stateName;
    public int layer;

    private float Normalizedtime = float.NegativeInfinity;
    private Animator animator;

    public override void Trigger(GameObject actor)
    {
        animator = actor.GetComponent(typeof(Animator)) as Animator;
        if (animator == null)
            return;

        if (animator.HasState(layer, Animator.StringToHash(stateName)))
        {
            animator.Play(stateName, layer, Normalizedtime);

            for (int i = 0; i < animator.layerCount; i++)
            {
                int weight = (i != layer) ? 0 : 1;
                animator.SetLayerWeight(i, weight);
            }
        }
        else
        {
            Debug.LogError("No se encontro la animacion " + stateName + " en el Animator " + animator.name);
        }
    }

    /// <summary>
    /// End does nothing, so the layer weights set in Trigger remain after the action ends.
    /// </summary>
    public override void End(GameObject Actor)
    {
    }
}
