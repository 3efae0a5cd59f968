using System.Collections.Generic;
using VoxelBusters.RuntimeSerialization;
using UnityEngine;
using CrossingSouls.SaveSystem;
using CrossingSouls.HUD.Notifications;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace CrossingSouls.HazardsV2
{
    [RuntimeSerializable]
    public abstract class PressurePlates : Activator, IRuntimeSerializable
    {
        protected bool isPressed;
        protected Animator _animator;
        protected ObjectWorldPosition _objectWorldPosition;

        [Tooltip("Cuando se salga de la pressure se debe avisar al/los activables?")]
        public bool alertActivablesOnExit = true;

        protected List<Collider2D> _lastEnters = new List<Collider2D>();

        [SerializeField]
        [UniqueIdentifier]
        string _uniqueID;

        #region MonoBehaviour API
        protected abstract bool CanActive(Collider2D other);
        protected virtual void Awake()
        {
            SerializedManager.Add(UniqueID, this);
            _animator = GetComponent(typeof(Animator)) as Animator;

            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        }
        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            if (CanActive(other))
            {
                if (!_lastEnters.Contains(other))
                {
                    _lastEnters.Add(other);

                    if (!isActive)
                        ActiveActivables();
                }
            }
        }
        protected virtual void OnTriggerStay2D(Collider2D other)
        {
            if (!isActive)
                OnTriggerEnter2D(other);
        }
        protected virtual void OnTriggerExit2D(Collider2D other)
        {
            if (_lastEnters.Contains(other))
            {
                _lastEnters.Remove(other);

                if (alertActivablesOnExit && isActive)
                {
                    if (_lastEnters.Count == 0)
                    {
                        DisableActivables();
                    }
                }
            }
        }
        #endregion

        #region Activator Impl
        public override void ActiveActivables()
        {
            isActive = true;

            if (_animator)
            {
                _animator.SetTrigger("On");
            }

            if (checkActivators)
            {
                LaunchCinematics();
            }

            base.ActiveActivables();
        }
        public override void DisableActivables()
        {
            isActive = false;

            if (_animator)
            {
                _animator.SetTrigger("Off");
            }

            if (!checkActivators)
            {
                cinematicActivable.activableObjects.ForEach(
                    x => x.activables.ForEach(
                    y =>
                    {
                        if (y != null)
                        {
                            y.Disable();
                        }
                    }));
            }

            base.DisableActivables();
        }
        #endregion

        #region IRuntimeSerializable
        public string UniqueID { get { return _uniqueID; } }
        public void WriteSerializationData(RuntimeSerializationInfo _info)
        {
            _info.AddValue<bool>("IsCinemactiLaunched", cinematicActivable.IsCinemactiLaunched);
            _info.AddValue<bool>("_isActive", isActive);
        }
        public object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            cinematicActivable.IsCinemactiLaunched = _info.GetValue<bool>("IsCinemactiLaunched");
            isActive = _info.GetValue<bool>("_isActive");

            if (isActive)
            {
                _animator.SetTrigger("On");
            }
			
            return this;
        }
        #endregion
    }
}
