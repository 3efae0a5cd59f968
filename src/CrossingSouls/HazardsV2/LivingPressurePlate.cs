using UnityEngine;
using CrossingSouls.Player;
using VoxelBusters.RuntimeSerialization;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace CrossingSouls.HazardsV2
{
    [RuntimeSerializable]
    public class LivingPressurePlate : PressurePlates
    {
        protected override bool CanActive(Collider2D other)
        {
            var player = PlayerManager.Instance.ActiveCharacter.Parent;

            var condition = true;

            condition &= GameManager.State == GameManager.States.Playing;
            condition &= Utils.CompareTagAndLayer(other, "Player", "InteractiveArea");
            condition &= player.PlayerWorldPosition.CurrentLevel == _objectWorldPosition.CurrentLevel;
            condition &= PlayerManager.IsActiveCharacterFromAlive();
            condition &= other.transform.parent == player.transform;
            condition |= Utils.CompareTagAndLayer(other, "Pushable", "InteractiveArea");

            return condition;
        }
    }
}
