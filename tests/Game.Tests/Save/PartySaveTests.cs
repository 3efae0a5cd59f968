/*
 * Changes the party in the booted game, saves slot 0, quits to the main menu and continues. It
 * then checks that the roster, the active hero and its skill flag, the per-hero movement speed and
 * health, and the party flags all come back as saved.
 */
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Save
{
    /// <summary>The party in a slot: saved at a checkpoint, quit to the main menu (the party is reset), Continue.</summary>
    public class PartySaveTests : EngineTest
    {
        [Fact]
        public void Continue_brings_back_the_saved_roster_active_hero_skills_and_health()
        {
            SaveKit.Boot(); // the party prefab holds every hero; the boot's config makes only Chris available
            NewGameToPlaying();
            Engine.Frames(60); // the level's load ends
            var pm = PlayerManager.Instance;
            // Matt is added to the living roster through Lua with canAttack off, so the restore
            // has to bring back both the roster entry and the skill flag.
            Lua.Run("AddAvailableCharacter(\"Living\", \"Matt\"); SetCharacterSkills(\"Living\", \"Matt\", \"canAttack\", false)");
            pm.SelectCharacter(Realms.Living, CharacterNames.Matt);
            pm.CanSwitchLivings = true;
            pm.HasDuatStone = true;
            // Chris's health and Matt's speed are changed on different heroes, so each hero's own
            // saved values get checked.
            pm.LivingCharacters.GetCharacter(CharacterNames.Chris).CharacterHealth.SetCurrentHealth(1.5f);
            pm.ActiveCharacter.CharacterController.movementSpeed = 2.5f;
            Lua.Run("SaveSlotLua(0)");

            GameManager.SceneController.LoadLevel(global::Boot.MainMenuScene, false, GameManager.States.MainMenu);
            MainMenu();
            // Return acts on the button selected when the menu opens, Continue, as in the Continue
            // tests.
            Press(KeyCode.Return);
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing && SceneManager.GetActiveScene().name == global::Boot.FirstLevel));
            Engine.Frames(60);

            // The instance is read again, so the asserts look at whatever PlayerManager the load
            // leaves.
            pm = PlayerManager.Instance;
            var living = pm.LivingCharacters.AvailableCharacters.ConvertAll(c => c.CharacterName);
            // The living roster must come back in the order Chris, then Matt, and the Duat roster
            // empty.
            Assert.Equal(new[] { CharacterNames.Chris, CharacterNames.Matt }, living);
            Assert.Empty(pm.DuatCharacters.AvailableCharacters);
            var matt = pm.ActiveCharacter;
            Assert.Equal(CharacterNames.Matt, matt.CharacterName);
            Assert.True(matt.gameObject.activeInHierarchy);
            Assert.False(matt.canAttack);
            Assert.Equal(2.5f, matt.CharacterController.movementSpeed);
            Assert.Equal(1.5f, pm.LivingCharacters.GetCharacter(CharacterNames.Chris).CharacterHealth.CurrentHealth);
            // Matt's health was never changed, so he keeps the 3 hearts the boot gives every hero.
            Assert.Equal(3f, matt.CharacterHealth.CurrentHealth);
            Assert.True(pm.CanSwitchLivings);
            Assert.True(pm.HasDuatStone);
        }
    }
}
