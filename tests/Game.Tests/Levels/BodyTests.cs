/*
 * Checks the party's body, in the booted game and in a tile test world. The movement keys set the
 * movement and facing directions and turn the interactive area while its notification stays
 * upright. A frozen hero keeps its facing, and entering the dialogue state drops an evading hero
 * back to grounded and vulnerable with no velocity. A hero walked onto a void tile vanishes,
 * returns on the last floor tile before it and blinks before turning vulnerable again.
 */
using CrossingSouls;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Levels
{
    /// <summary>The party's body on the booted game: facing from the stick, status reset when a dialogue starts.</summary>
    public class BodyTests : EngineTest
    {
        [Fact]
        public void TheStickSetsFacingAndTurnsTheInteractiveAreaButNotItsNotification()
        {
            NewGame();
            var parent = PlayerManager.Instance.ActiveCharacter.Parent;
            // A new game starts with the hero facing down.
            Assert.Equal(Vector2.down, parent.LastViewDirection);

            // A held for three frames walks the hero left.
            Engine.SetKey(KeyCode.A, true);
            Engine.Frames(3);
            Assert.Equal(Vector2.left, parent.MovementDirection);
            Assert.Equal(Vector2.left, parent.LastViewDirection);
            // Facing left turns the interactive area to 90 degrees about z, while the notification
            // under it keeps the identity rotation.
            Assert.Equal(90f, parent.InteractiveArea.transform.rotation.eulerAngles.z, 3);
            Assert.Equal(Quaternion.identity, parent.Notification.rotation);
            Engine.SetKey(KeyCode.A, false);
            Engine.Frame();
            Assert.Equal(Vector2.zero, parent.MovementDirection);
            Assert.Equal(Vector2.left, parent.LastViewDirection);          // facing stays

            PlayerManager.Instance.ActiveCharacter.Freeze(true);             // a frozen hero does not read the stick
            Engine.SetKey(KeyCode.W, true);
            Engine.Frames(3);
            Engine.SetKey(KeyCode.W, false);
            Assert.Equal(Vector2.left, parent.LastViewDirection);
        }

        [Fact]
        public void ADialogueResetsTheEvadingHeroToGroundedAndVulnerable()
        {
            NewGame();
            var hero = PlayerManager.Instance.ActiveCharacter;
            // Alt together with D for two frames starts an evade to the right, which makes the
            // hero invulnerable.
            Engine.SetKey(KeyCode.LeftAlt, true);
            Engine.SetKey(KeyCode.D, true);
            Engine.Frames(2);
            Engine.SetKey(KeyCode.LeftAlt, false);
            Engine.SetKey(KeyCode.D, false);
            Assert.Equal(CSCharacterController.States.Evade, hero.CharacterController.State);
            Assert.True(hero.CharacterDamage.Invulnerability);

            GameManager.ChangeState(GameManager.States.Dialogue);
            Assert.Equal(CSCharacterController.States.Grounded, hero.CharacterController.State);
            Assert.False(hero.CharacterDamage.Invulnerability);
            // The body's velocity is zeroed along with the state reset.
            Assert.Equal(Vector2.zero, hero.Parent.CSRigidbody.Velocity);
        }

        [Fact]
        public void AHeroFallenIntoTheVoidReappearsOnTheLastFloorBlinkingThenVulnerable()
        {
            Tests.Hero.HeroWorld.Game();
            var tm = Tests.Hero.HeroWorld.Map();
            // Cell (5, 3) becomes void, two cells right of the hero's start at (3, 3).
            tm.Map.SetTile(5, 3, 0, Tests.Hero.HeroWorld.Void);
            var hero = Tests.Hero.HeroWorld.Hero(Tests.Hero.HeroWorld.Cell(3, 3));
            var sprite = hero.Parent.PlayerWorldPosition.SpriteRenderer;
            Engine.Frame();
            Engine.SetKey(KeyCode.D, true);
            // D stays held until the hero falls and disappears, within 2 seconds.
            Assert.True(RunUntil(() => hero.CharacterDamage.State == CharacterDamage.States.Dissappeared, 2f));
            Engine.SetKey(KeyCode.D, false);

            Assert.True(RunUntil(() => hero.CharacterDamage.State != CharacterDamage.States.Dissappeared, 2f));
            Engine.Frames(2);                                                   // the body's tile follows on the fixed step
            // Tile 4 is the last floor cell walked before the void at 5.
            Assert.Equal(4, hero.Parent.CSRigidbody.CurrentTile.X);
            // The shadow shows again at once while the sprite is still in its blink.
            Assert.True(hero.Parent.PlayerWorldPosition.ShadowRenderer.enabled);
            Assert.False(sprite.enabled);                                       // blinking
            Engine.Frames(90);                                                  // seven blinks later
            Assert.True(sprite.enabled);
            Assert.False(hero.CharacterDamage.Invulnerability);
        }
    }
}
