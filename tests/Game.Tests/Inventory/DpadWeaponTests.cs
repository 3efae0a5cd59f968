/*
 * Checks that bomb and stun items used from the d-pad spawn their effect at the hero's shadow,
 * copy the hero's levels and leave their slot empty. Prefab builds an effect object whose levels
 * and position differ from the hero's, so matching values afterwards come from the spawn. Add
 * places one stackable usable item in a chosen inventory slot.
 */
using CrossingSouls;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.Player;
using Tests.Save;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Inventory
{
    /// <summary>The bomb and stun items used from the d-pad in the booted game.</summary>
    public class DpadWeaponTests : EngineTest
    {
        /// <summary>
        /// Shadow level 3, current level 4 and position (50, 50) are set through reflection, so any
        /// match with the hero afterwards shows the spawn overwrote them.
        /// </summary>
        static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            Parts.Child(go, "Shadow");
            var wp = go.AddComponent<ObjectWorldPosition>();
            Inspector.Set(wp, "_shadowLevel", 3);
            Inspector.Set(wp, "_currentLevel", 4);
            go.transform.position = new Vector3(50f, 50f, 0f);
            return go;
        }

        /// <summary>
        /// The name code is "_" plus the name; the item goes to the given slot of the Inventary tab
        /// and must be accepted as one copy.
        /// </summary>
        static T Add<T>(string name, int slot) where T : UsableItem
        {
            var item = ScriptableObject.CreateInstance<T>();
            item.name = name;
            item.nameCode = "_" + name;
            item.stackeable = true;
            item.itemPosition = new ItemPosition(ItemPosition.TabsEnum.Inventary, slot);
            Assert.True(GUIController.InventaryController.AddItem(item, 1));
            return item;
        }

        [Fact]
        public void Bomb_and_stun_items_drop_their_prefab_at_the_hero_on_its_level_and_are_used_up()
        {
            SaveKit.Boot();
            NewGameToPlaying();
            var bomb = Add<BombItem>("Bomb", 1);
            bomb.bombPrefab = Prefab("BombFx");
            var stun = Add<StunItem>("Stun", 2);
            stun.StunPrefab = Prefab("StunFx");
            var hero = PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition;
            // The hero's shadow position before use; each spawn must land within 0.01 of it in 2D.
            Vector3 at = hero.ShadowTransform.position;

            Press(KeyCode.Alpha3); // d-pad right: the bomb
            Press(KeyCode.Q);
            // The bomb effect is instantiated directly, so it is found under Unity's "(Clone)"
            // suffix.
            var dropped = GameObject.Find("BombFx(Clone)");
            Assert.NotNull(dropped);
            Assert.True(Vector2.Distance(at, dropped.transform.position) < 0.01f);
            var wp = dropped.GetComponent<ObjectWorldPosition>();
            Assert.Equal(hero.ShadowLevel, wp.ShadowLevel);
            Assert.Equal(hero.CurrentLevel, wp.CurrentLevel);
            // The only bomb was in slot 1, so quantity 0 shows it was spent.
            Assert.Equal(0, GUIController.InventaryController.GetSlot<ItemSlot>(0, 1).Quantity);

            Press(KeyCode.Alpha1); // d-pad left: the stun
            Press(KeyCode.Q);
            // The stun effect comes from the pooling manager instead, under a non-persistent pool
            // named after the prefab, and the active instance in that pool is the one just used.
            var pool = PrefabPoolingManager.Instance.transform.Find("Prefab Pools No Persistent/StunFx Pool");
            Assert.NotNull(pool);
            GameObject stunned = null;
            foreach (Transform t in pool) if (t.gameObject.activeSelf) stunned = t.gameObject;
            Assert.NotNull(stunned);
            Assert.True(Vector2.Distance(at, stunned.transform.position) < 0.01f);
            Assert.Equal(hero.ShadowLevel, stunned.GetComponent<ObjectWorldPosition>().ShadowLevel);
            Assert.Equal(0, GUIController.InventaryController.GetSlot<ItemSlot>(0, 2).Quantity);
        }
    }
}
