/*
 * Cutscene actor event that places an actor at a target transform and can set its world level.
 * Trigger finds the actor's ObjectWorldPosition and moves the actor. It lifts the actor by the
 * entity size when the target marks the feet, and writes the level to both CurrentLevel and
 * ShadowLevel. CacheState records the position and levels for the revert system.
 */
using CrossingSouls;
using CrossingSouls.Entity;
using System.Collections.Generic;
using UnityEngine;

using CinemaDirector.Helpers;


[CinemaDirector.CutsceneItem("CrossingSouls", "Set Position And Level", CinemaDirector.CutsceneItemGenre.ActorItem)]
public class SetPositionAndLevel : CinemaDirector.CinemaActorEvent, IRevertable
{
    public Transform position;
    public bool positionBasedOnFeet = false;
    /// <summary>
    /// -1, or any other negative value, leaves the actor's level unchanged.
    /// </summary>
    public int level = -1;

    [Header("Revert Mode")]
    public CinemaDirector.RevertMode editorRevertMode;
    public CinemaDirector.RevertMode runtimeRevertMode;

    public override void Trigger(GameObject actor)
    {
        if (actor != null)
        {
            // ObjectWorldPosition comes from the EntityController when there is one, otherwise
            // from the actor itself. If neither is found, an error is logged and the actor is not
            // moved.
            EntityController ec = actor.GetComponent<EntityController>();
            ObjectWorldPosition owp = null;

            if (ec != null)
            {
                owp = ec.ObjectWorldPosition;
            }
            else
            {
                owp = actor.GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            }

            if (owp == null)
            {
                Debug.LogError("Object World position is missing...");
                return;
            }

            //Posicion
            actor.transform.position = position.position;
            // With positionBasedOnFeet the actor is raised by EntitySize: a target at (3, 1, 0)
            // with size 2 gives (3, 3, 0).
            if (owp != null && positionBasedOnFeet)
                actor.transform.position = actor.transform.position + ( Vector3.up * owp.EntitySize );

            //Nivel
            if (owp != null && level >= 0)
                owp.ShadowLevel = owp.CurrentLevel = level;
        }
    }

    public RevertInfo[] CacheState()
    {
        List<RevertInfo> infos = new List<RevertInfo>();

            Transform ta = ActorTrackGroup.Actor.transform;
            Vector3 position = ta.position;
            // Unlike Trigger, this looks for ObjectWorldPosition only on the actor itself. Levels
            // are therefore cached only when that component is there and a level will be set.
            ObjectWorldPosition owp = ActorTrackGroup.Actor.transform.GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            infos.Add(new RevertInfo(this, ta, "position", position));

            if (owp != null && level >= 0)
            {
                int currentLevel = owp.CurrentLevel;
                int shadowLevel = owp.ShadowLevel;

                //Añadimos Current Level (Para el revert)
                infos.Add(new RevertInfo(this, owp, "CurrentLevel", currentLevel));

                //Añadimos Shadow Level (Para el revert)
                infos.Add(new RevertInfo(this, owp, "ShadowLevel", shadowLevel));
            }

        return infos.ToArray();
    }

    public CinemaDirector.RevertMode EditorRevertMode
    {
        get { return editorRevertMode; }
        set { editorRevertMode = value; }
    }
    public CinemaDirector.RevertMode RuntimeRevertMode
    {
        get { return runtimeRevertMode; }
        set { runtimeRevertMode = value; }
    }
}
