/*
 * Tests the party manager singleton on a freshly booted game: replacing its config, heroes added
 * by story calls, cycling living heroes with Shift, leaving the body as a ghost with Control and
 * coming back with Tab, the ghost's death handing control back, and the game states that disable
 * and re-enable the player. Each test starts from NewGame, so it sees the boot config, in which
 * living switching is off. PartyWithGhost builds on that boot to make a party with two living
 * heroes, a Duat hero and the duat stone. Input comes from Press with key codes, and time moves on
 * through Engine.Frame, Engine.Frames and RunUntil between assertions.
 */
using System;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Levels
{
    /// <summary>The party: its config, story additions and the living-hero switch, on the booted game.</summary>
    public class PartyTests : EngineTest
    {
        [Fact]
        public void TheConfigsCanSwitchSetsLivingSwitching()
        {
            NewGame();
            // This is checked first, so the true value asserted later is known to come from the
            // new config and not from the boot one.
            Assert.False(PlayerManager.Instance.CanSwitchLivings); // the boot config says no switching

            var config = ScriptableObject.CreateInstance<PlayerManagerConfig>();
            // The new config holds a single living hero, and Init makes that hero the active
            // character, as the last assertion checks.
            config.Add(new CharacterConfig(CharacterNames.Chris, false, true, true), Realms.Living);
            config.canSwitch = true;
            // Init is called on the running instance, so the same manager takes the new config.
            PlayerManager.Instance.Init(config);
            Assert.True(PlayerManager.Instance.CanSwitchLivings);
            Assert.Equal(CharacterNames.Chris, PlayerManager.Instance.ActiveCharacter.CharacterName);
        }

        [Fact]
        public void ShiftCyclesToTheHeroTheStoryAdded()
        {
            NewGame();
            // The story call names the realm and the hero as strings. The first hero stays active,
            // and the reference kept here is compared by identity after each Shift press.
            PlayerManager.Instance.AddAvailableCharacter("Living", "Matt");
            var chris = PlayerManager.Instance.ActiveCharacter;

            Press(KeyCode.LeftShift); // switching is off in the boot config
            Engine.Frame();
            // With switching off, the same instance must still be active after the press and a
            // frame.
            Assert.Same(chris, PlayerManager.Instance.ActiveCharacter);

            // Setting the flag directly, without a new config, is enough for the next Shift press
            // to cycle to the added hero. That hero's object becomes active while the first hero's
            // object is hidden.
            PlayerManager.Instance.CanSwitchLivings = true;
            Press(KeyCode.LeftShift);
            var matt = PlayerManager.Instance.ActiveCharacter;
            Assert.Equal(CharacterNames.Matt, matt.CharacterName);
            Assert.True(matt.gameObject.activeInHierarchy);
            Assert.False(chris.gameObject.activeInHierarchy);
        }
    

        // Booted game whose party has two living heroes, Chris's ghost and the duat stone.
        static CharacterManager PartyWithGhost()
        {
            NewGame();
            PlayerManager.Instance.AddAvailableCharacter("Living", "Matt");
            PlayerManager.Instance.AddAvailableCharacter("Duat", "Chris");
            // The stone flag is set together with the Duat hero. Every ghost test below presses
            // Control on this party.
            PlayerManager.Instance.HasDuatStone = true;
            // The active character here is the living body. Callers keep it so they can check that
            // the very same instance is active again after the soul returns.
            return PlayerManager.Instance.ActiveCharacter;
        }

        [Fact]
        public void ControlLeavesTheBodyAsAGhostAndTabReturnsToIt()
        {
            var body = PartyWithGhost();
            Press(KeyCode.LeftControl);
            // Leaving the body changes the world's active realm, not only the active hero, and the
            // new hero's parent reports the Duat realm.
            Assert.Equal(Realms.Duat, GameManager.RealmManager.ActiveRealm);
            var ghost = PlayerManager.Instance.ActiveCharacter;
            Assert.Equal(Realms.Duat, ghost.Parent.Realm);
            Assert.True(ghost.gameObject.activeInHierarchy);

            Engine.Frames(60);
            Press(KeyCode.Tab);
            Assert.Equal(Realms.Living, GameManager.RealmManager.ActiveRealm);
            Assert.Same(body, PlayerManager.Instance.ActiveCharacter);
            // After the return, the ghost's object is hidden and the body is again the same active
            // instance.
            Assert.False(ghost.gameObject.activeInHierarchy);
        }
    

        [Fact]
        public void TheGhostsDeathReturnsTheSoulHalfHealed()
        {
            var body = PartyWithGhost();
            Press(KeyCode.LeftControl);
            var ghost = PlayerManager.Instance.ActiveCharacter;
            Engine.Frames(60);

            // A loss of 100 puts the ghost straight into the Dead state.
            ghost.CharacterHealth.UpdateHealth(-100f);
            Assert.Equal(CharacterHealth.States.Dead, ghost.CharacterHealth.State);
            // The return to the living realm is not immediate. RunUntil polls for it with a limit
            // of 5.
            Assert.True(RunUntil(() => GameManager.RealmManager.ActiveRealm == Realms.Living, 5f));
            Assert.Same(body, PlayerManager.Instance.ActiveCharacter);
            // Once the soul is back, the dead ghost's current health reads exactly 0.5.
            Assert.Equal(0.5f, ghost.CharacterHealth.CurrentHealth);
        }
    

        [Fact]
        public void TheGameStatesTurnThePlayerOffAndOn()
        {
            NewGame();
            int off = 0, on = 0;
            // The handlers are kept in variables so the same delegates can be taken off the static
            // events afterwards.
            Action offHandler = () => off++, onHandler = () => on++;
            PlayerManager.OnPlayerManagerDisabled += offHandler;
            PlayerManager.OnPlayerManagerEnabled += onHandler;
            // The events are static and outlive the test. The finally removes the handlers even
            // when an assertion throws, so later tests do not run these closures.
            try
            {
                // A cutscene state turns the player manager's object off within one frame.
                GameManager.ChangeState(GameManager.States.Cutscene);
                Engine.Frame();
                Assert.False(PlayerManager.Instance.gameObject.activeSelf);
                GameManager.ChangeState(GameManager.States.Playing);
                Engine.Frame();
                Assert.True(PlayerManager.Instance.gameObject.activeSelf);
                // One change to Cutscene and one back to Playing raise exactly one event each.
                Assert.Equal(1, off);
                Assert.Equal(1, on);
            }
            finally
            {
                PlayerManager.OnPlayerManagerDisabled -= offHandler;
                PlayerManager.OnPlayerManagerEnabled -= onHandler;
            }
        }
    }
}
