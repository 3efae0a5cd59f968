using System;
using System.Reflection;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Levels
{
    /// <summary>The party: its config, story additions and the living-hero switch, on the booted game.</summary>
    public class PartyTests : EngineTest
    {
        // A second hero in the party's living prefab, built as the host builds Chris.
        static void AddHeroToPrefab(CharacterNames name, Type animation, Type audio, Type controller)
        {
            typeof(Boot).GetMethod("Hero", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[]
                { PlayerManager.Instance.LivingCharacters.gameObject, name, animation, audio, controller, typeof(CharacterCombat) });
        }

        [Fact]
        public void TheConfigsCanSwitchSetsLivingSwitching()
        {
            NewGame();
            Assert.False(PlayerManager.Instance.CanSwitchLivings); // the boot config says no switching

            var config = ScriptableObject.CreateInstance<PlayerManagerConfig>();
            config.Add(new CharacterConfig(CharacterNames.Chris, false, true, true), Realms.Living);
            config.canSwitch = true;
            PlayerManager.Instance.Init(config);
            Assert.True(PlayerManager.Instance.CanSwitchLivings);
            Assert.Equal(CharacterNames.Chris, PlayerManager.Instance.ActiveCharacter.CharacterName);
        }

        [Fact]
        public void ShiftCyclesToTheHeroTheStoryAdded()
        {
            NewGame();
            AddHeroToPrefab(CharacterNames.Matt, typeof(MathAnimation), typeof(MathAudio), typeof(MathController));
            PlayerManager.Instance.AddAvailableCharacter("Living", "Matt");
            var chris = PlayerManager.Instance.ActiveCharacter;

            Press(KeyCode.LeftShift); // switching is off in the boot config
            Engine.Frame();
            Assert.Same(chris, PlayerManager.Instance.ActiveCharacter);

            PlayerManager.Instance.CanSwitchLivings = true;
            Press(KeyCode.LeftShift);
            var matt = PlayerManager.Instance.ActiveCharacter;
            Assert.Equal(CharacterNames.Matt, matt.CharacterName);
            Assert.True(matt.gameObject.activeInHierarchy);
            Assert.False(chris.gameObject.activeInHierarchy);
        }
    }
}
