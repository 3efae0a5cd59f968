/*
 * Combines several Activator components into one AND gate. It subscribes to the activate and
 * disable events of each listed activator and reacts only when the combined state decides the
 * outcome. When all of them are active, it either adds its own camera targets to a cinematic
 * already playing on the activator that fired, or launches its own cinematics. When any of them
 * goes inactive, it disables its activables directly. Its own ActiveActivables and
 * DisableActivables are overridden to do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

namespace CrossingSouls.HazardsV2
{
    public class ActivatorListener : Activator
    {
        /// <summary>
        /// Overrides the base Start and only wires handlers to every activator in the list. An
        /// activator listed twice gets two subscriptions, so the handlers run twice.
        /// </summary>
        protected override void Start()
        {
            foreach (Activator activator in activators)
            {
                activator.OnActiveActivator += Active;
                activator.OnDisableActivator += Disabe;
            }
        }

        private void Active(Activator current)
        {
            if (CheckActivator())
            {
                // If the cinematic of the triggering activator is already running, this listener's
                // targets are added to it instead of starting a second cinematic.
                if (current.cinematicActivable.cinematic != null && current.cinematicActivable.cinematic.IsPlaying)
                {
                    foreach (var information in cinematicActivable.activableObjects)
                    {
                        // Copies the target settings into a fresh object, so this entry's index
                        // can be found later by reference.
                        var ct = new CinematicTarget
                        {
                            TargetTransform = information.target.TargetTransform,
                            EaseInDuration = information.target.EaseInDuration,
                            HoldDuration = information.target.HoldDuration,
                            EaseType = information.target.EaseType
                        };

                        current.cinematicActivable.cinematic.CinematicTargets.Add(ct);
                        // Snapshot of the activables, so later edits to information.activables do
                        // not change what this pending activation fires.
                        List<Activable> _activables = new List<Activable>(information.activables);
                        // Declared before assignment so the finish handler can remove both
                        // lambdas, including itself.
                        UnityEngine.Events.UnityAction<int> onReached = null;
                        UnityEngine.Events.UnityAction onFinished = null;
                        current.cinematicActivable.cinematic.OnCinematicTargetReached.AddListener(onReached = (i) =>
                        {
                            // The index is looked up when the target is reached, because other
                            // listeners may have appended targets too. Only reaching this copy
                            // fires these activables.
                            if (i == current.cinematicActivable.cinematic.CinematicTargets.IndexOf(ct))
                            {
                                _activables.ForEach(x => x.Active());
                            }
                        });
                        current.cinematicActivable.cinematic.OnCinematicFinished.AddListener(onFinished = () =>
                        {
                            current.cinematicActivable.cinematic.OnCinematicTargetReached.RemoveListener(onReached);
                            current.cinematicActivable.cinematic.OnCinematicFinished.RemoveListener(onFinished);
                        });
                    }
                }
                else
                {
                    LaunchCinematics();
                }
            }
        }

        /// <summary>
        /// Runs whenever any activator turns off. It disables the activables only when the combined
        /// check now fails, and skips null entries.
        /// </summary>
        private void Disabe(Activator current)
        {
            if (!CheckActivator())
            {
                cinematicActivable.activableObjects.ForEach((x) => x.activables.ForEach((y) => { if (y != null) y.Disable(); }));
            }
        }

        public override void ActiveActivables()
        {
        }

        public override void DisableActivables()
        {
        }

        /// <summary>
        /// AND over all activators, so an empty list yields true. Example: states true, false, true
        /// give false.
        /// </summary>
        private bool CheckActivator()
        {
            var result = true;
            if (activators.Count > 0)
            {
                for (int i = 0; i < activators.Count; i++)
                {
                    result &= activators[i].isActive;
                }
            }
            return result;
        }
    }
}
