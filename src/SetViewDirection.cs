/*
 * A cutscene event that turns an actor to face a chosen direction. It uses the full direction set
 * for ActorAnimation and the three-quarter set for NPC and enemy animations. CacheState records
 * the controller's current direction so it can be restored under the editor or runtime revert
 * mode.
 */
using UnityEngine;
using CinemaDirector;
using CrossingSouls.Entity;
using CrossingSouls.Entity.Enemies;

[CutsceneItem("CrossingSouls/Animator", "SetViewDirection", CutsceneItemGenre.MecanimItem)]
public class SetViewDirection : CinemaActorEvent, CinemaDirector.Helpers.IRevertable
{
    public ViewingDirections viewDirection;
    public ViewingDirections3_4 viewDirection3_4;
    [Header("Revert Mode")]
    public RevertMode editorRevertMode;
    public RevertMode runtimeRevertMode;

    private EntityAnimation _entityAnimation;

    public override void Trigger(GameObject actor)
    {
        // Actors without an EntityAnimation are skipped without error.
        _entityAnimation = (EntityAnimation)actor.GetComponent(typeof(EntityAnimation));
        if (_entityAnimation != null)
        {
            // Only the direction field that matches the animation's type has any effect on a given
            // actor.
            if (_entityAnimation is ActorAnimation)
            {
                ((ActorAnimation)_entityAnimation).SetCharacterViewDirection(viewDirection);
            }
            if (_entityAnimation is NPCAnimation)
            {
                ((NPCAnimation)_entityAnimation).SetCharacterViewDirection(viewDirection3_4);
            }
            if (_entityAnimation is EnemyAnimation)
            {
                ((EnemyAnimation)_entityAnimation).SetCharacterViewDirection(viewDirection3_4);
            }
        }
    }

    public CinemaDirector.Helpers.RevertInfo[] CacheState()
    {
        // Reads the actor from the track group rather than from a passed-in object, and unlike
        // Trigger it assumes an EntityAnimation is present.
        _entityAnimation = (EntityAnimation)(ActorTrackGroup.Actor.GetComponent(typeof(EntityAnimation)));

        // The saved value is restored by member name through RevertInfo, so the controller's
        // property must keep the name ViewDirection.
        var prevVD = _entityAnimation.EntityController.ViewDirection;

        return new CinemaDirector.Helpers.RevertInfo[] { 
                    new CinemaDirector.Helpers.RevertInfo(this, _entityAnimation.EntityController, "ViewDirection", prevVD)
        };
    }

    public RevertMode EditorRevertMode
    {
        get { return editorRevertMode; }
        set
        {
            editorRevertMode = value;
        }
    }

    public RevertMode RuntimeRevertMode
    {
        get { return runtimeRevertMode; }
        set
        {
            runtimeRevertMode = value;
        }
    }
}
