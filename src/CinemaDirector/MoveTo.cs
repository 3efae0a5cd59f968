/*
 * A cutscene action that walks an actor in a straight line to an end point at a fixed speed,
 * starting from a set point or from the player's active character. Initialize switches off the
 * actor's path agent and, for enemies, its state machine. Trigger places the actor and fixes its
 * direction. UpdateTime moves it each frame during play, and SetTime places it directly when
 * scrubbing. End stops the actor and sets its final facing, Stop turns the agent and state machine
 * back on, and CacheState records what the move changes so it can be reverted.
 */
using System.Collections.Generic;

using UnityEngine;
using CrossingSouls.Entity;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.Player;
using Telnoro.PathFinding;
using NodeCanvas.StateMachines;

namespace CinemaDirector
{
    [CutsceneItem("CrossingSouls", "Move Actor To", CutsceneItemGenre.ActorItem)]
    public class MoveTo : CinemaActorAction, Helpers.IRevertable
    {
        [Header("Waypoints")]
        public bool moveFromPlayer = false;
        public Transform initPosition;
        public Transform endPosition;
        /// <summary>
        /// Used only to draw the start marker in the editor when moveFromPlayer is set.
        /// </summary>
        public Transform estimatedPosition;
        public ViewingDirections facingOnFinish;
        public ViewingDirections3_4 facingOnFinish3_4; //NPC

        [Header("Revert Mode")]
        public RevertMode editorRevertMode;
        public RevertMode runtimeRevertMode;

        private EntityController _entityController;
        private NavMeshAgent2D _navMeshAgent2D;
        [Header("Behaviour")]
        public float speed = 3;

        /// <summary>
        /// Unit direction from the actor's shadow to endPosition, fixed in Trigger and reused by
        /// every UpdateTime.
        /// </summary>
        private Vector3 _dirNor;
        private Transform _actor;

        public override void Initialize()
        {
            // The cast assumes the action sits on an actor track. With no actor, the rest is
            // skipped and the cached components stay null.
            _actor = ((IActorTrack)TimelineTrack).Actor;

            if (_actor == null)
                return;

            _entityController = (EntityController)_actor.GetComponent(typeof(EntityController));
            _navMeshAgent2D = (NavMeshAgent2D)_actor.GetComponent(typeof(NavMeshAgent2D));

            if (_navMeshAgent2D != null)
            {
                // The path is cancelled before the agent is disabled, so no old path is pending
                // when Stop re-enables it.
                _navMeshAgent2D.CancelPath(true);
                _navMeshAgent2D.enabled = false;
            }

            if (_entityController is NPCController)
            {
            }
            if (_entityController is EnemyController)
            {
                // The enemy's state machine is turned off for the cutscene, and Stop turns it back
                // on.
                var OwnerFSM = (FSMOwner)_entityController.GetComponent(typeof(FSMOwner));
                if (OwnerFSM != null)
                {
                    OwnerFSM.enabled = false;
                }
            }
            if (_entityController is ActorController)
            {
            }
        }

        public override void Trigger(GameObject Actor)
        {
            if(moveFromPlayer)
            {
                // The player's facing and position are copied only during real playback, so
                // previewing in the editor leaves the actor where it is.
                if (this.Cutscene.State == Cutscene.CutsceneState.Playing && Application.isPlaying)
                {
                    _entityController.ViewDirection = PlayerManager.Instance.ActiveCharacter.Parent.LastViewDirection;
                    Actor.transform.position = PlayerManager.Instance.ActiveCharacter.transform.position;
                }
                // The actor is activated here, and for this mode CacheState saves the active state
                // so it can be reverted.
                Actor.gameObject.SetActive(true);

                var distance = Vector2.Distance(endPosition.position, _entityController.ObjectWorldPosition.ShadowTransform.position);
                // Example: 6 units from the shadow to the end at speed 3 gives a 2-second
                // duration.
                Duration = distance / speed;
            
            }
            else
            {
                // Placed EntitySize units above the start point.
                Actor.transform.position = initPosition.position + (Vector3.up * _entityController.ObjectWorldPosition.EntitySize);
            }

            // Measured from the shadow transform, not from the actor's own position.
            _dirNor = (endPosition.position - _entityController.ObjectWorldPosition.ShadowTransform.position).normalized;
        }

        public override void UpdateTime(GameObject Actor, float time, float deltaTime)
        {
            // Velocity stays on the controller while moving and is zeroed in End. Translate moves
            // along the actor's local axes.
            _entityController.Velocity = _dirNor * speed;

            _entityController.transform.Translate(_entityController.Velocity * deltaTime);
        }

        public override void SetTime(GameObject Actor, float time, float deltaTime)
        {
            // True only for a positive time, for example firetime 2 and time 0.5, so at time 0 the
            // actor is left untouched.
            if (this.firetime + time > this.firetime)
            {
                // With moveFromPlayer, scrubbing starts from this action's own position, because
                // the player's position is only copied during playback.
                Actor.transform.position = (moveFromPlayer) ? (this.transform.position) : (initPosition.position);

                if (time <= Duration)
                {
                    // Lerping from the just-reset start gives a straight-line placement. Example:
                    // time 1 of a Duration of 4 puts the actor a quarter of the way, then raises
                    // it by EntitySize.
                    Actor.transform.position = Vector3.Lerp(Actor.transform.position, endPosition.position, time / Duration) + (Vector3.up * _entityController.ObjectWorldPosition.EntitySize);
                }
            }
        }

        /// <summary>
        /// Zeroing Velocity ends controller-driven motion. The final facing uses the direction set
        /// that matches the controller's type.
        /// </summary>
        public override void End(GameObject Actor)
        {
            _entityController.Velocity = Vector2.zero;
            if (_entityController is ActorController)
            {
                ((ActorController)_entityController).ActorAnimation.SetCharacterViewDirection(facingOnFinish);
            }
            if (_entityController is NPCController)
            {
                ((NPCController)_entityController).NpcAnimation.SetCharacterViewDirection(facingOnFinish3_4);
            }

            if (_entityController is EnemyController)
            {
                ((EnemyController)_entityController).GetComponent<EnemyAnimation>().SetCharacterViewDirection(facingOnFinish3_4);
            }
        }

        /// <summary>
        /// Undoes Initialize by switching the path agent and the enemy state machine back on.
        /// </summary>
        public override void Stop()
        {
            if (_navMeshAgent2D != null)
            {
                _navMeshAgent2D.enabled = true;
            }
            if (_entityController is NPCController)
            {
            }
            if (_entityController is EnemyController)
            {
                // A failure while fetching or enabling the state machine is logged with the actor
                // and controller rather than thrown.
                try
                {
                    var OwnerFSM = (FSMOwner)_entityController.GetComponent(typeof(FSMOwner));
                    if (OwnerFSM != null)
                    {
                        OwnerFSM.enabled = true;
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogErrorFormat("MoveTo.Stop: el Actor : {0}, EntityController es del tipo enemigo pero es {1}\n {2}", _actor, _entityController, e);
                }
            }
            if (_entityController is ActorController)
            {
            }
        }

        /// <summary>
        /// Editor markers: a solid sphere at the estimated start when moveFromPlayer is set,
        /// otherwise a wire sphere at initPosition, falling back to this object's position. A red
        /// cube marks the end, with a green line from start to end.
        /// </summary>
        public void OnDrawGizmos()
        {
            Gizmos.color = Color.blue;
            if (moveFromPlayer)
                Gizmos.DrawSphere((!estimatedPosition) ? this.transform.position : estimatedPosition.position, 0.1f);
            else
                Gizmos.DrawWireSphere((!initPosition) ? this.transform.position : initPosition.position, 0.1f);

            if (endPosition)
            {
                Gizmos.color = new Color(1f, 0.2f, 0.2f, 0.8f);
                Gizmos.DrawWireCube(endPosition.position, Vector3.one * 0.2f);

                Gizmos.color = Color.green;
                Gizmos.DrawLine((moveFromPlayer) ? ((!estimatedPosition) ? this.transform.position : estimatedPosition.position) : ((!initPosition) ? this.transform.position : initPosition.position), endPosition.position);
            }
        }

        /// <summary>
        /// Records, for each actor on the track, its local position, rotation and scale and the
        /// controller's ViewDirection. The active state is added only when moveFromPlayer is set,
        /// since only then does Trigger activate the actor.
        /// </summary>
        public Helpers.RevertInfo[] CacheState()
        {
            var hList = new List<Helpers.RevertInfo>();
            for (int i = 0; i < GetActors().Count; i++)
            {
                var thisTransform = GetActors()[i];
                // Assumes every actor on the track has an EntityController.
                var entityCtrl = (EntityController)(thisTransform.GetComponent(typeof(EntityController)));

                hList.Add(new Helpers.RevertInfo(this, thisTransform, "localPosition", thisTransform.localPosition));
                hList.Add(new Helpers.RevertInfo(this, thisTransform, "localRotation", thisTransform.localRotation));
                hList.Add(new Helpers.RevertInfo(this, thisTransform, "localScale", thisTransform.localScale));

                hList.Add(new Helpers.RevertInfo(this, entityCtrl, "ViewDirection", entityCtrl.ViewDirection));

                if (moveFromPlayer)
                {
                    hList.Add(new Helpers.RevertInfo(this, thisTransform.gameObject, "SetActive", thisTransform.gameObject.activeSelf));
                }
            }

            return hList.ToArray();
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
}
