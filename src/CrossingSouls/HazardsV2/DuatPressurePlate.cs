using UnityEngine;
using CrossingSouls.Player;
using VoxelBusters.RuntimeSerialization;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace CrossingSouls.HazardsV2
{
    [RuntimeSerializable]
    public class DuatPressurePlate : PressurePlates
    {
        Material _duatMaterial;

        protected override bool CanActive(Collider2D other)
        {
            var player = PlayerManager.Instance.ActiveCharacter.Parent;

            var condition = true;

            condition &= GameManager.State == GameManager.States.Playing;
            condition &= Utils.CompareTagAndLayer(other, "Player", "InteractiveArea");
            condition &= PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentLevel == _objectWorldPosition.CurrentLevel;
            condition &= PlayerManager.IsActiveCharacterFromDuat();
            condition &= other.transform.parent == player.transform;

            return condition;
        }
        protected override void Awake()
        {
            base.Awake();

            _duatMaterial = _objectWorldPosition.SpriteRenderer.sharedMaterial;
        }
        protected override void OnEnable()
        {
            base.OnEnable();

            RealmManager.OnRealmChanged -= OnRealmChanged;
            RealmManager.OnRealmChanged += OnRealmChanged;
        }
        void OnDisable()
        {
            RealmManager.OnRealmChanged -= OnRealmChanged;
        }
        void OnRealmChanged(Realms newRealm)
        {
            _duatMaterial.SetFloat("IsDuat", newRealm == Realms.Duat ? 1 : 0);
            _objectWorldPosition.SpriteRenderer.enabled = newRealm == Realms.Duat ? true : false;

            if (isActive && newRealm == Realms.Living)
            {
                _lastEnters.Clear();

                if (alertActivablesOnExit)
                {
                    DisableActivables();
                }
            }
        }
        void Destroy()
        {
            if (_duatMaterial != null)
            {
                Destroy(_duatMaterial);
            }
        }
    }
}
