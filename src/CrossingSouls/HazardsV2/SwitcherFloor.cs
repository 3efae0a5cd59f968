using UnityEngine;
using CrossingSouls.Combat;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls.SaveSystem;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace CrossingSouls.HazardsV2
{
    [RuntimeSerializable]
    public class SwitcherFloor : Activator, IRuntimeSerializable
    {
        protected Animator _animator;
        protected ObjectWorldPosition _objectWorldPosition;
        protected Transform _damageAreaTransform;
        protected bool isCinematicViewed;

        [UniqueIdentifier]
        [SerializeField]
        string _uniqueID;

        #region UnityAPI
        void Awake()
        {
            SerializedManager.Add(UniqueID, this);

            _animator = GetComponent(typeof(Animator)) as Animator;
            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _damageAreaTransform = this.transform.Find("DamageArea");
        }
        #endregion
        #region TakeDamage
        public void TakeDamage(AttackInfo attackInfo)
        {
            if (attackInfo.Attacker.ShadowLevel == _objectWorldPosition.ShadowLevel)
            {
                if (attackInfo.Attacker.CompareTag("Player") || attackInfo.Attacker.CompareTag("Projectile"))
                {
                    if (attackInfo.OnAttackAccepted != null)
                    {
                        attackInfo.OnAttackAccepted(_objectWorldPosition, attackInfo);
                    }

                    if (isActive)
                    {
                        DisableActivables();
                    }
                    else
                    {
                        ActiveActivables();
                    }

                    if (attackInfo.OnAttackFinished != null)
                    {
                        attackInfo.OnAttackFinished(_objectWorldPosition, attackInfo);
                    }
                }
            }
        }
        #endregion
        #region Activabe Implementation
        public override void ActiveActivables()
        {
            _animator.SetTrigger("On");
            isActive = true;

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
        #region Serializable Implementation
        public string UniqueID { get { return _uniqueID; } }
        public void WriteSerializationData(RuntimeSerializationInfo _info)
        {
            _info.AddValue<bool>("isCinematicViewed", cinematicActivable.IsCinemactiLaunched);
            _info.AddValue<bool>("_isActive", isActive);
        }
        public object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            cinematicActivable.IsCinemactiLaunched = _info.GetValue<bool>("isCinematicViewed");
            isActive = _info.GetValue<bool>("_isActive");

            if (checkActivators)
            {
                cinematicActivable.activableObjects.ForEach(
                    x => x.activables.ForEach(
                    y =>
                    {
                        if (y != null)
                        {
                            y.Restore();
                        }
                    }));
            }

            _animator.Play(isActive ? "On" : "Off", 0, 1f);

            return this;
        }
        #endregion
    }
}
