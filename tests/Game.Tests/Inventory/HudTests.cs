/*
 * Starts a saved game with Chris active, adds Kevin from the Duat party and makes him active by
 * reflection, then initializes the party HUD and switches it to Chris.
 */
using CrossingSouls;
using CrossingSouls.HUD;
using CrossingSouls.Player;
using Tests.Save;
using UnityEngine;
using Xunit;

namespace Tests.Inventory
{
    public class HudTests : EngineTest
    {
        [Fact]
        public void The_party_bar_follows_the_active_hero_even_when_it_starts_on_a_duat_one()
        {
            var pm = SaveKit.Game(Vector2.zero);
            var hud = HUDController.PlayersHUD;
            var chris = pm.ActiveCharacter;
            pm.AddAvailableCharacter("Duat", "Kevin");
            var kevin = pm.DuatCharacters.GetCharacter(CharacterNames.Kevin);
            // Setting the field directly lets Init run while a Duat character is active.
            SaveKit.Set(pm, "_activeCharacter", kevin);

            hud.Init(pm);
            hud.ChangeHUDCharacter(chris);

            // The HUD's slot list is read by reflection: Chris's slot must be the selected one and
            // Kevin's not, and both the health slider and the heart module show Chris's 2.5.
            var slots = (System.Collections.Generic.List<PlayerSlotHUD>)SaveKit.Get(hud, "allIconSlots");
            Assert.True(slots[(int)CharacterNames.Chris].selectedBorder.enabled);
            Assert.False(slots[(int)CharacterNames.Kevin].selectedBorder.enabled);
            Assert.Equal(2.5f, slots[(int)CharacterNames.Chris].healthSlider.value);
            Assert.True(hud.LivingModule.panel.activeSelf);
            Assert.Equal(2.5f, hud.LivingModule.heartSlider.currentValue);
        }
    }
}
