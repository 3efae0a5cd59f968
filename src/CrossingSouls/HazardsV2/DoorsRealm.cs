/*
 * Entity realm subclass that runs the base Awake and then caches the child named "Collider"; its
 * character-change, Duat and Living connection overrides are empty, so those realm events do
 * nothing here.
 */
using UnityEngine;

namespace CrossingSouls.HazardsV2
{
    [System.Obsolete("This class is not use anymore, will be delete ASAP")]
    public class DoorsRealm : Entity.EntityRealm
    {
        protected Transform _collider;

        #region Entity methods
        public override void Awake()
        {
            base.Awake();
            _collider = transform.Find("Collider");
        }
        
        protected override void OnActiveCharacterChanged(Player.CharacterManager newCharacter)
        {
        }

        protected override void OnDuatConnection()
        {
        }

        protected override void OnLivingConnection()
        {
        }
        #endregion
    }
}
