/*
 * A cutscene event that plays a named state on the actor's Animator in one layer. It gives that
 * layer full weight and sets every other layer to zero. If the state is missing, it logs an error
 * instead.
 */
using UnityEngine;
using CinemaDirector;

[CutsceneItem("CrossingSouls/Animator", "Play Mecanim Animation (Weight)", CutsceneItemGenre.MecanimItem)]
public class PlayAnimatorStateWeight : CinemaActorEvent
{
    public string stateName;
    public int layer;

    /// <summary>
    /// Negative infinity is the same value Animator.Play uses when no time is given.
    /// </summary>
    float Normalizedtime = float.NegativeInfinity;
    private Animator animator;

    public override void Initialize()
    {
        animator = ActorTrackGroup.Actor.GetComponent(typeof(Animator)) as Animator;
    }

    public override void Trigger(GameObject actor)
    {
        // The Animator is looked up again from the actor passed in, replacing the one cached by
        // Initialize.
        animator = actor.GetComponent(typeof(Animator)) as Animator;

        if (animator == null)
            return;

        if (animator.HasState(layer, Animator.StringToHash(stateName)))
        {
            animator.Play(stateName, layer, Normalizedtime);

            // Example: layer 1 of three layers gives weights 0, 1, 0.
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
}
