/*
 * Boots a saved game into play and puts a stack of two healing sodas in the first inventory slot.
 * Key presses then show that using the soda from the d-pad heals by its amount and spends one,
 * that it is kept at full health, and that an emptied slot is released.
 */
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.Player;
using Tests.Save;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Inventory
{
    /// <summary>The d-pad's quick items in the booted game.</summary>
    public class DpadTests : EngineTest
    {
        [Fact]
        public void A_health_item_on_the_dpad_heals_the_hero_and_is_used_up()
        {
            SaveKit.Boot();
            NewGameToPlaying();
            var soda = ScriptableObject.CreateInstance<HealthItem>();
            soda.name = "Soda";
            soda.nameCode = "_Soda";
            soda.stackeable = true;
            soda.healthToRestore = 1f;
            soda.itemPosition = new ItemPosition(ItemPosition.TabsEnum.Inventary, 0);
            Assert.True(GUIController.InventaryController.AddItem(soda, 2));
            var health = PlayerManager.Instance.ActiveCharacter.CharacterHealth;
            // Health 1 leaves room for the 1-point heal, so a use reads 1 + 1 = 2.
            health.SetCurrentHealth(1f);
            var slot = GUIController.InventaryController.GetSlot<ItemSlot>(0, 0);
            Assert.Equal(2, slot.Quantity);

            // Q uses the selected d-pad item, so with nothing selected the quantity stays at 2.
            Press(KeyCode.Q); // nothing selected yet
            Assert.Equal(2, slot.Quantity);
            Press(KeyCode.Alpha2); // d-pad up
            Press(KeyCode.Q);
            Assert.Equal(2f, health.CurrentHealth);
            Assert.Equal(1, slot.Quantity);

            health.SetCurrentHealth(health.TotalHealth);
            Press(KeyCode.Q); // full health: the item is kept
            Assert.Equal(1, slot.Quantity);

            // Spending the last soda drops the quantity to 0 and clears the slot's item.
            health.SetCurrentHealth(1f);
            Press(KeyCode.Q);
            Assert.Equal(0, slot.Quantity);
            Assert.Null(slot.Item);
            Press(KeyCode.Q); // the emptied slot was let go
            // Health is still 2 after the extra press, so nothing was used.
            Assert.Equal(2f, health.CurrentHealth);
        }
    }
}
