/*
 * Uses a bomb by spawning bombPrefab at the active character's shadow position. It then copies the
 * character's shadow level and current level onto the bomb's ObjectWorldPosition, so the bomb sits
 * on the same layer. It returns false and spawns nothing when ItemCanBeUsed refuses.
 */
using UnityEngine;
using CrossingSouls.Player;

namespace CrossingSouls.GUI.Inventory
{
    public class BombItem : UsableItem
    {
        public GameObject bombPrefab;

        public override bool UseItem()
        {
            if (ItemCanBeUsed())
            {
                Vector3 pos = PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowTransform.position;
                var bomb = Instantiate(bombPrefab, pos, Quaternion.identity);
                bomb.GetComponent<ObjectWorldPosition>().ShadowLevel = PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowLevel;
                bomb.GetComponent<ObjectWorldPosition>().CurrentLevel = PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentLevel;
                return true;
            }
            return false;
        }
    }
}
