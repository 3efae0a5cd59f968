/*
 * Sets up the switch framework for hazards: Activable targets that can be activated, disabled or
 * restored, and Activator sources that announce changes through events and can drive a camera
 * cinematic. When it has a cinematic that may still play, an Activator plays it and activates each
 * group of activables as the camera reaches that group's target. Otherwise it activates every
 * non-null activable at once. Listeners for a cinematic are added on each launch and removed when
 * it finishes, and the game state switches to cutscene and back around it. Chained activators are
 * combined through checkActivators.
 */
using System;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls.HazardsV2;
using CrossingSouls.Player;
using UnityEngine;
using UnityEngine.Events;

namespace CrossingSouls.HazardsV2
{
    /// <summary>
    /// Especifica un activable individual.
    /// </summary>
    public abstract class Activable : MonoBehaviour
    {
        public bool isActive { get; set; }

        public Activable.States startingState;

        public enum States
        {
            None,
            Active,
            Disabled
        }

        /// <summary>
        /// Applies the inspector starting state on every enable: Active calls Restore rather than
        /// Active, Disabled calls Disable, and None does nothing.
        /// </summary>
        protected virtual void OnEnable()
        {
            if(startingState == Activable.States.Active)
            {
                Restore();
            }else if(startingState == Activable.States.Disabled)
            {
                Disable();
            }
        }

        public abstract void Active();

        public abstract void Disable();

        public abstract void Restore();
    }

    [Serializable]
    public class ActivabableObject
    {
        public List<Activable> activables;
        public CinematicTarget target;
    }

    /// <summary>
    /// Especifica si el activador lanzar una cinematica.
    /// Especifica que los activables se activan al final de la cinemática
    /// </summary>
    [Serializable]
    public class CinematicActivable
    {
        public List<ActivabableObject> activableObjects;
        public ProCamera2DCinematics cinematic;
        /// <summary>
        /// When true, which is the default, the cinematic plays only on the first launch, and later
        /// launches activate everything directly.
        /// </summary>
        public bool onlyOnce = true;

        /// <summary>
        /// Set when the cinematic finishes, not when it starts.
        /// </summary>
        public bool IsCinemactiLaunched { get; set; }
    }

    public abstract class Activator : MonoBehaviour
    {

        public Activator.States startingState;

        public CinematicActivable cinematicActivable;
        public List<Activator> activators;    //Activadores que activan este, en lugar de interruptores activan el interruptor pero no activan directamente los activables.

        public enum States
        {
            None,
            Active,
            Disabled
        }

        protected bool _isActive;    

        public event Action<Activator> OnActiveActivator;
        public event Action<Activator> OnDisableActivator;

        public bool isActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;
            }
        }

        /// <summary>
        /// True only when this activator and every activator in the list are active; with an empty
        /// list it is just this one's own flag. E.g. own flag true with list [true, false] gives
        /// false.
        /// </summary>
        public bool checkActivators
        {
            get
            {
                bool checkActivators = _isActive;
                if (activators.Count > 0)
                {
                    for(int i = 0; i < activators.Count; i++)
                    {
                        checkActivators &= activators[i].isActive;
                    }

                }

                return checkActivators;
            }
        }

        /// <summary>
        /// Raises OnDisableActivator with this instance if anyone has subscribed; it does not touch
        /// any activables itself.
        /// </summary>
        public virtual void DisableActivables()
        {
            if (OnDisableActivator != null)
                OnDisableActivator(this);
        }

        protected void LaunchCinematics()
        {
            // Plays when a cinematic is assigned and either it has not run yet or onlyOnce is
            // false; otherwise the else branch activates everything immediately.
            if (cinematicActivable.cinematic != null && (!cinematicActivable.IsCinemactiLaunched || !cinematicActivable.onlyOnce))
            {
                // The handlers are kept in locals so the finished handler can remove exactly the
                // listeners that this launch added.
                UnityAction onStarted = null;
                UnityAction onFinished = null;
                var onTargetReached = new List<UnityAction<int>>();

                cinematicActivable.cinematic.OnCinematicStarted.AddListener(onStarted = () =>
                {
                    GameManager.ChangeState(GameManager.States.InGameCutscene);
                    PlayerManager.Instance.ActiveCharacter.CharacterController.StopPlayerImmediately();
                });

                // On finish, the handler unsubscribes every listener from this launch, so a repeat
                // launch does not stack duplicate handlers.
                cinematicActivable.cinematic.OnCinematicFinished.AddListener(onFinished = () =>
                {
                    cinematicActivable.cinematic.OnCinematicStarted.RemoveListener(onStarted);
                    cinematicActivable.cinematic.OnCinematicFinished.RemoveListener(onFinished);
                    onTargetReached.ForEach((r) => cinematicActivable.cinematic.OnCinematicTargetReached.RemoveListener(r));

                    cinematicActivable.IsCinemactiLaunched = true;
                    // Also marks the cinematics of the feeding activators as launched, so with
                    // onlyOnce they will not replay it.
                    activators.ForEach((x) => { x.cinematicActivable.IsCinemactiLaunched = true; });

                    // Targets are rebuilt on every launch, so clearing them here stops the list
                    // from growing from one launch to the next.
                    cinematicActivable.cinematic.CinematicTargets.Clear();
                    GameManager.ChangeState(GameManager.States.Playing);                    
                });

                foreach (var activableObject in cinematicActivable.activableObjects)
                {
                    // Copies the configured target into a new object; the reached handler below
                    // looks up this exact instance.
                    CinematicTarget ct = new CinematicTarget()
                    {
                        TargetTransform = activableObject.target.TargetTransform,
                        EaseInDuration = activableObject.target.EaseInDuration,
                        HoldDuration = activableObject.target.HoldDuration,
                        EaseType = activableObject.target.EaseType
                    };                                        

                    cinematicActivable.cinematic.CinematicTargets.Add(ct);
                    // Takes a copy of the activable list at launch, so later changes to the
                    // inspector list don't change what this handler activates.
                    var _activables = new List<Activable>(activableObject.activables);
                    UnityAction<int> onReached = null;
                    cinematicActivable.cinematic.OnCinematicTargetReached.AddListener(onReached = (i) =>
                    {
                        // The reached index is compared with this target's position in the list,
                        // so each group activates only when its own target is reached.
                        if (i == cinematicActivable.cinematic.CinematicTargets.IndexOf(ct))
                        {
                            _activables.ForEach((x) => x.Active());
                        }
                    });
                    onTargetReached.Add(onReached);

                }

                cinematicActivable.cinematic.Play();
            }
            else
            {
                // Direct path: activates every activable in every group right away and skips null
                // entries.
                cinematicActivable.activableObjects.ForEach((x) => {
                    x.activables.ForEach((y) =>
                    {
                        if (y != null)
                        {
                            y.Active();
                        }
                    });
                });                
            }
        }

        protected virtual void OnEnable()
        {
        }

        /// <summary>
        /// Unlike Activable, the starting state is applied in Start, so it runs once for the
        /// component rather than on every enable.
        /// </summary>
        protected virtual void Start()
        {
            if (startingState == Activator.States.Active)
            {
                ActiveActivables();
            }
            else if (startingState == Activator.States.Disabled)
            {
                DisableActivables();
            }
        }

        /// <summary>
        /// Only raises OnActiveActivator; the activables themselves are handled by listeners or by
        /// LaunchCinematics.
        /// </summary>
        public virtual void ActiveActivables()
        {            
            if (OnActiveActivator != null)
                OnActiveActivator(this);                       
        }
    }   
}
