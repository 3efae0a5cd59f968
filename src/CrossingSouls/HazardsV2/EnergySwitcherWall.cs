/*
 * A wall switch that a projectile hit turns on, and that then drives its Activator base. Switching
 * on or off sets animator triggers and isActive, optionally launches cinematics, and forwards to
 * the base methods. A positive deactiveTime schedules an automatic switch-off. UpdateStatus
 * carries the world position on each hit-driven switch-on and on each switch-off. It registers
 * with SerializedManager in Awake under its unique ID. It saves whether the cinematic was seen
 * and, for switches without a timer, its on/off state. Loading restores the animator pose and,
 * with checkActivators, the activables.
 */
using System;
using UnityEngine;
using CrossingSouls.Combat;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls.SaveSystem;

namespace CrossingSouls.HazardsV2
{
    [RuntimeSerializable(false, false)]
    public class EnergySwitcherWall : Activator, IRuntimeSerializable, ITargetable
    {
        [Header ("Behaviour")]
        public float deactiveTime;

        /// <summary>
        /// When true, hits are ignored and ActiveActivables returns at once.
        /// </summary>
        public bool disableSwitcher;
        protected bool isCinematicViewed;
        private Animator _animator;

        [UniqueIdentifier]
        [SerializeField]
        private string _uniqueID;
        public event Action<ObjectWorldPosition> UpdateStatus;

        private ObjectWorldPosition _worldPosition;

        public string UniqueID { get { return _uniqueID; } }

        /// <summary>
        /// Looked up on first use and cached; if the component is missing, the lookup repeats on
        /// every access.
        /// </summary>
        public ObjectWorldPosition WorldPosition
        {
            get
            {
                if (_worldPosition == null)
                {
                    _worldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
                }
                return _worldPosition;
            }
        }

        /// <summary>
        /// Set once a hit switches the wall on; nothing in this class clears it.
        /// </summary>
        public bool UnableToTarget { get; set; }

        private void Awake()
        {
            // Registers with the save system under _uniqueID.
            SerializedManager.Add(_uniqueID, this);
            _animator = GetComponent(typeof(Animator)) as Animator;

            if (disableSwitcher)
                _animator.SetTrigger("Disable");
        }

        public void TakeInteraction(AttackInfo attackInfo)
        {
            // Only projectiles count, and only while the switch is off and not disabled. Hits
            // while it is on are ignored, so the timer is not restarted.
            if ((attackInfo.Attacker).CompareTag("Projectile") && !_isActive && !disableSwitcher)
            {
                ActiveActivables();
                if (deactiveTime > 0)
                {
                    // Called by name through Invoke, and DisableSwitcher cancels it by the same
                    // name. Example: deactiveTime 5 turns the switch off five seconds after the
                    // hit.
                    Invoke("DisableActivables", deactiveTime);
                }
                if (UpdateStatus != null)
                    UpdateStatus(WorldPosition);
                UnableToTarget = true;
            }
        }
        
        public override void ActiveActivables()
        {
            if (disableSwitcher) return;
            _animator.SetTrigger("On");
            isActive = true;
            // Cinematics are launched here only when checkActivators is set.
            if (checkActivators)
            {
                LaunchCinematics();
            }

            base.ActiveActivables();
        }

        public override void DisableActivables()
        {
            _animator.SetTrigger("Off");

            isActive = false;

            // Without checkActivators, the activables are disabled directly here, skipping null
            // entries.
            if (!checkActivators)
            {
                cinematicActivable.activableObjects.ForEach((x) => x.activables.ForEach((y) => { if (y != null) y.Disable(); }));
            }

            if (UpdateStatus != null)
                UpdateStatus(WorldPosition);

            base.DisableActivables();
        }

        /// <summary>
        /// Always switches off first, even when re-enabling. When disabling, any pending timed
        /// switch-off is also cancelled.
        /// </summary>
        public void DisableSwitcher(bool disableSwitcher)
        {
            DisableActivables();
            this.disableSwitcher = disableSwitcher;

            if (this.disableSwitcher)
            {
                _animator.SetTrigger("Disable");
                CancelInvoke("DisableActivables");
            }
                
        }

        public void WriteSerializationData(RuntimeSerializationInfo _info)
        {
            // Only switches without a timer store their on/off state. Timed ones load with
            // whatever isActive they already have.
            if (deactiveTime == 0)
                _info.AddValue<bool>("_isActive", isActive);

            _info.AddValue<bool>("isCinematicViewed", cinematicActivable.IsCinemactiLaunched);
        }

        public object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            cinematicActivable.IsCinemactiLaunched = _info.GetValue<bool>("isCinematicViewed");
            if (deactiveTime == 0)
                isActive = _info.GetValue<bool>("_isActive");

            // Activables are restored only when checkActivators is set.
            if (checkActivators)
            {
                cinematicActivable.activableObjects.ForEach((x) => x.activables.ForEach((y) => { if (y != null) y.Restore(); }));
            }

            // Normalized time 1 jumps straight to the last frame of On or Off, skipping the
            // transition.
            _animator.Play(isActive ? "On" : "Off", 0, 1);

            return this;
        }
    }
}
