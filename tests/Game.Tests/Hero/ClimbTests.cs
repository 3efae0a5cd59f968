/*
 * Drives a hero at a climbable wall built on the map's climbing layer, checking the HUD's action
 * prompt, the climb itself and the ways a climb ends early. Each test sets up the game, the wall
 * and the prompt before placing the hero. It then presses keys, steps frames and reads private
 * fields through Get and Set. The climb starts with E at the wall's foot and moves with W. It ends
 * early with Space or when energy is emptied, and is refused when the hero's special moves are
 * switched off.
 */
using CrossingSouls;
using CrossingSouls.HUD.Notifications;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Hero.HeroWorld;

namespace Tests.Hero
{
    public class ClimbTests : EngineTest
    {
        /// <summary>
        /// Returns the HUD's action notification; its private _current field names the interactable
        /// the prompt is showing.
        /// </summary>
        internal static ActionNotification Prompt() { return Tests.World.WorldKit.Hud(); }

        /// <summary>A wall to climb in column 3: its foot at row 3, Climb tiles on rows 4-5, the ledge at row 6, floor above.</summary>
        static TileManager ClimbWall()
        {
            // Starts from the 12 x 12 floor map and puts the wall on layer 2, the climbing layer,
            // so the floor on layer 0 under it is untouched.
            var tm = Map();
            // ClimbStart marks both ends of the wall: row 3 is where the climb begins and row 6 is
            // the ledge the hero pulls himself onto.
            tm.Map.SetTile(3, 3, 2, ClimbStart);
            tm.Map.SetTile(3, 4, 2, Climb);
            tm.Map.SetTile(3, 5, 2, Climb);
            tm.Map.SetTile(3, 6, 2, ClimbStart);
            // Row 7 gets Floor on the climbing layer, above the ledge.
            tm.Map.SetTile(3, 7, 2, Floor);
            return tm;
        }

        [Fact]
        public void AtTheFootOfAClimbWallThePromptShowsAndOthersSeeChrisIcon()
        {
            Game();
            ClimbWall();
            var prompt = Prompt();
            // A 4 x 4 sprite kept so the test can later compare it by reference with the icon's
            // sprite.
            var chrisIcon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            Set(prompt, "living", new CharactersSprite { Chris = chrisIcon });
            var icon = Get<Image>(prompt, "iconImage");
            // Chris by default, standing at the wall's foot; Cell(3, 3) is (2.24, 2.24) with T =
            // 0.64.
            var hero = HeroWorld.Hero(Cell(3, 3));
            var rb = hero.Parent.CSRigidbody;
            Engine.Frame();
            // One frame is enough for the prompt to take the wall's interactable as its current
            // one.
            var climbing = Get<IInteractuable>(prompt, "_current");
            Assert.NotNull(climbing);
            Assert.True(climbing.canInteract);
            Assert.False(icon.gameObject.activeSelf);                    // Chris himself needs no hint

            // Column 6 of row 3 is plain floor three cells away, so the prompt drops the wall and
            // the wall reports it can no longer be used.
            rb.TraslateTo(Cell(6, 3), 0);
            Engine.Frame();
            Assert.Null(Get<IInteractuable>(prompt, "_current"));
            Assert.False(climbing.canInteract);

            Set(hero, "name", CharacterNames.Matt);                       // another hero at the wall
            rb.TraslateTo(Cell(3, 3), 0);
            // Two frames let the prompt pick up the same wall object again, now showing the icon
            // with the sprite set as the living Chris.
            Engine.Frames(2);
            Assert.Same(climbing, Get<IInteractuable>(prompt, "_current"));
            Assert.True(icon.gameObject.activeSelf);
            Assert.Same(chrisIcon, icon.sprite);
        }

        [Fact]
        public void ChrisClimbsTheWallAndPullsHimselfOntoTheLedge()
        {
            Game();
            var tm = ClimbWall();
            Prompt();
            var chris = HeroWorld.Hero(Cell(3, 3));
            // A climb cost of 10 makes the energy drop measurable within the 30 frames of climbing
            // below.
            Set(chris.CharacterController, "climbEnergyCost", 10f);
            var rb = chris.Parent.CSRigidbody;
            var pwp = chris.Parent.PlayerWorldPosition;
            var foot = Get<AudioSource>(chris.CharacterAudio, "footAudioSource");
            var logs = Tests.Dialogue.DialogueKit.Logs();
            Engine.Frame();

            // E is held for a single frame and released before the asserts, so it is read only
            // once.
            Engine.SetKey(KeyCode.E, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.E, false);
            Assert.Equal(CSCharacterController.States.Special, chris.CharacterController.State);
            // While climbing, gravity is off and the hero takes no damage; the body is snapped to
            // y = 2.56 - 0.12 = 2.44.
            Assert.Equal(0f, rb.gravityScale);
            Assert.True(chris.CharacterDamage.Invulnerability);
            Assert.Equal(4 * T - 0.12f, rb.CurrentPosition.y, 3);           // shadow's top at the tile's top

            // Holding W climbs; the rise shows as sprite height over a body that does not move.
            Engine.SetKey(KeyCode.W, true);
            Engine.Frames(30);
            Assert.True(pwp.SpriteHeight > 0.2f);
            Assert.Equal(4 * T - 0.12f, rb.CurrentPosition.y, 3);           // the body stays, the sprite rises
            Assert.True(chris.CharacterHealth.CurrentEnergy < 100f);
            Assert.True(chris.CharacterAnimation.Animator.GetBool("Climbing"));
            Assert.True(foot.isPlaying);                                    // the climbing clip's steps
            // Keeps W held for up to 300 frames until the climb leaves Special; the bound keeps a
            // climb that never ends from hanging the test.
            for (int i = 0; i < 300 && chris.CharacterController.State == CSCharacterController.States.Special; i++)
            Engine.Frame();
            Engine.SetKey(KeyCode.W, false);

            // After the pull-up the hero stands on ledge tile (3, 6) at shadow level 2, with
            // gravity 2, damage and movement restored and facing up.
            Assert.Equal(CSCharacterController.States.Grounded, chris.CharacterController.State);
            Assert.Equal((3, 6), (tm.GetTile(rb.CurrentPosition).X, tm.GetTile(rb.CurrentPosition).Y));
            Assert.Equal(2, pwp.ShadowLevel);
            Assert.Equal(0f, pwp.SpriteHeight);
            Assert.Equal(2f, rb.gravityScale);
            Assert.False(chris.CharacterDamage.Invulnerability);
            Assert.Equal(Vector2.up, chris.Parent.LastViewDirection);
            Assert.False(chris.CharacterController.MovementForbidden);
            Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));  // a message or a clip event that throws is logged
        }

        [Fact]
        public void ChrisLetsGoOnAJumpOrEmptyEnergyAndClimbsOnlyWithSpecialMoves()
        {
            Game();
            ClimbWall();
            Prompt();
            var chris = HeroWorld.Hero(Cell(3, 3));
            // A delegate, so each assert reads the controller's state at that moment.
            var state = (System.Func<CSCharacterController.States>)(() => chris.CharacterController.State);
            Engine.Frame();
            Engine.SetKey(KeyCode.E, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.E, false);
            // One extra frame after the release, before checking that the climb began.
            Engine.Frame();
            Assert.Equal(CSCharacterController.States.Special, state());

            Engine.SetKey(KeyCode.Space, true);                              // jump off
            Engine.Frame();
            Engine.SetKey(KeyCode.Space, false);
            // Jumping off goes straight to InAir and undoes the climb's zero gravity and
            // invulnerability.
            Assert.Equal(CSCharacterController.States.InAir, state());
            Assert.Equal(2f, chris.Parent.CSRigidbody.gravityScale);
            Assert.False(chris.CharacterDamage.Invulnerability);

            // Sixty frames give the jump time to end before the wall is taken again from the foot.
            Engine.Frames(60);
            Engine.SetKey(KeyCode.E, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.E, false);
            Assert.Equal(CSCharacterController.States.Special, state());
            chris.CharacterHealth.UpdateEnergy(-100f);                       // worn out
            Engine.Frame();
            // With energy at zero, the next frame lets go of the wall.
            Assert.Equal(CSCharacterController.States.InAir, state());

            Engine.Frames(60);
            // With special moves off, E at the wall does nothing and the hero stays Grounded.
            chris.canSpecialMove = false;
            Engine.SetKey(KeyCode.E, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.E, false);
            Assert.Equal(CSCharacterController.States.Grounded, state());
        }
    }
}
