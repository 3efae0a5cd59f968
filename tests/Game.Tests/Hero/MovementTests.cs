/*
 * Checks how the hero moves through its controller and CSRigidbody: walking into wall tiles,
 * jumping, evading, timed and frozen movement locks, the conditions that allow moving, resting
 * when idle, being stopped by a hit, and stepping off a raised ledge. Most tests build a game and
 * a tile map and spawn a hero at a tile. They then feed keys frame by frame and assert on
 * rigidbody position and velocity, controller state, energy and animator state. The evade test
 * uses PlayAs with Chris instead.
 */
using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;
using static Parts;

namespace Tests.Hero
{
    public class MovementTests : EngineTest
    {
        [Fact]
        public void HeroWalksWithTheStickAndStopsAtAWallTile()
        {
            Game();
            var tm = Map();
            // A wall tile at (6, 3) on layer 0 lies three tiles right of the hero's start at (3,
            // 3).
            tm.Map.SetTile(6, 3, 0, Wall);
            var hero = HeroWorld.Hero(Cell(3, 3));
            var rb = hero.Parent.CSRigidbody;
            Engine.Frame();
            // x0 is read after one frame, so it is the start position after the first update.
            float x0 = rb.CurrentPosition.x;

            Engine.SetKey(KeyCode.D, true);
            Engine.Frames(10);
            Assert.Equal(Vector2.right * 4f, rb.Velocity);               // movementSpeed
            Assert.True(rb.CurrentPosition.x > x0);
            // 60 more frames carry the hero to the wall. His x then rests 0.24 short of the wall
            // tile's left edge at 6 * T.
            Engine.Frames(60);
            Assert.Equal(6 * T - 0.24f, rb.CurrentPosition.x, 3);         // shadow's right edge against the wall tile

            // Releasing the key brings velocity back to zero within two frames, with no sliding.
            Engine.SetKey(KeyCode.D, false);
            Engine.Frames(2);
            Assert.Equal(Vector2.zero, rb.Velocity);
        }

        [Fact]
        public void SpaceJumpsPayingEnergyAndTheHeroLandsGrounded()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            var pwp = hero.Parent.PlayerWorldPosition;
            Engine.Frame();

            // A two-frame press takes off: energy is already down to 90 and the sprite is above
            // its shadow. 120 frames later the sprite height is back at 0 and the state is
            // Grounded.
            Engine.SetKey(KeyCode.Space, true);
            Engine.Frames(2);
            Engine.SetKey(KeyCode.Space, false);
            Assert.Equal(90f, hero.CharacterHealth.CurrentEnergy);
            Assert.True(pwp.SpriteHeight > 0f);
            Assert.Equal(CSCharacterController.States.InAir, hero.CharacterController.State);

            Engine.Frames(120);
            Assert.Equal(0f, pwp.SpriteHeight);
            Assert.Equal(CSCharacterController.States.Grounded, hero.CharacterController.State);
        }

        [Fact]
        public void EvadeDashesInvulnerableAndEndsWithItsAnimation()
        {
            var hero = PlayAs(CharacterNames.Chris);
            var rb = hero.Parent.CSRigidbody;
            // The rigidbody gets the Enemy layer mask so the test can watch the evade clear it to
            // 0 and then put back 1 << 9. That is the same mask, since Enemy is layer 9.
            rb.collisionLayer = 1 << LayerMask.NameToLayer("Enemy");
            float x0 = rb.CurrentPosition.x;

            // Evading with D held dashes right. After two frames the state is Evade, energy is
            // down to 80, and the hero is invulnerable with no collision mask.
            Engine.SetKey(KeyCode.LeftAlt, true);
            Engine.SetKey(KeyCode.D, true);
            Engine.Frames(2);
            Engine.SetKey(KeyCode.LeftAlt, false);
            Engine.SetKey(KeyCode.D, false);
            Assert.Equal(CSCharacterController.States.Evade, hero.CharacterController.State);
            Assert.Equal(80f, hero.CharacterHealth.CurrentEnergy);
            Assert.True(hero.CharacterDamage.Invulnerability);
            Assert.Equal(0, rb.collisionLayer.value);

            Engine.Frames(24);                                          // past 70% of the 0.5 s "Evade" clip
            Assert.Equal(0.6f, rb.CurrentPosition.x - x0, 2);           // the three chained pushes
            // By this point invulnerability is off and the collision mask is restored, while the
            // state is still Evade. Only the end of the clip returns the state to Grounded.
            Assert.False(hero.CharacterDamage.Invulnerability);
            Assert.Equal(1 << 9, rb.collisionLayer.value);
            Assert.Equal(CSCharacterController.States.Evade, hero.CharacterController.State);

            Engine.Frames(8);                                           // the clip ends: back to Idle by its exit time
            Assert.Equal(CSCharacterController.States.Grounded, hero.CharacterController.State);
            Assert.True(hero.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
        }

        [Fact]
        public void StopPlayerForbidsMovingForItsTimeAndKeepsAFreezeSetMeanwhile()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            Engine.Frames(10);

            // StopPlayer(0.5f) sets MovementForbidden at once. 40 frames later its time has run
            // out and the flag is clear.
            hero.CharacterController.StopPlayer(0.5f);
            Assert.True(hero.CharacterController.MovementForbidden);
            Engine.Frames(40);
            Assert.False(hero.CharacterController.MovementForbidden);

            // Freezing the hero during a second stop keeps movement forbidden after the stop's
            // time ends, so the end of the timer does not lift a freeze.
            hero.CharacterController.StopPlayer(0.5f);
            hero.Freeze(true);
            Engine.Frames(40);
            Assert.True(hero.CharacterController.MovementForbidden);
        }

        [Fact]
        public void OnlyAnAliveUndamagedActiveHeroMovesEvenInTheAir()
        {
            var game = Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            Engine.Frame();
            // A vertical force lifts the hero into InAir, and CharacterCanMove stays true there.
            hero.Parent.CSRigidbody.AddVerticalForce(4f);
            Engine.Frames(2);
            Assert.Equal(CSCharacterController.States.InAir, hero.CharacterController.State);
            Assert.True(hero.CharacterController.CharacterCanMove());

            // Switching the game to Dialogue makes CharacterCanMove false. So does setting the
            // hero's damage state to Damaged after the game is back in Playing.
            SetState(game, GameManager.States.Dialogue);
            Assert.False(hero.CharacterController.CharacterCanMove());
            SetState(game, GameManager.States.Playing);
            SetState(hero.CharacterDamage, CharacterDamage.States.Damaged);
            Assert.False(hero.CharacterController.CharacterCanMove());
        }

        [Fact]
        public void AnIdleHeroRestsAndAnyInputWakesItFromTheRestClip()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            var animator = hero.CharacterAnimation.Animator;
            // After 9 * 60 frames without input the hero is still Grounded, and 70 more frames put
            // him in Resting. The idle threshold therefore falls between these counts, and the
            // animator moves to a state tagged Rest.
            Engine.Frames(9 * 60);
            Assert.Equal(CSCharacterController.States.Grounded, hero.CharacterController.State);
            Engine.Frames(70);
            Assert.Equal(CSCharacterController.States.Resting, hero.CharacterController.State);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsTag("Rest"));    // the animator follows "Resting"

            // Pressing D wakes the hero within two frames: he is Grounded again and the animator's
            // Resting flag is cleared.
            Engine.SetKey(KeyCode.D, true);
            Engine.Frames(2);
            Assert.Equal(CSCharacterController.States.Grounded, hero.CharacterController.State);
            Assert.False(animator.GetBool("Resting"));
        }

        [Fact]
        public void AHitStopsTheWalkingHero()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            Engine.Frame();
            Engine.SetKey(KeyCode.D, true);
            Engine.Frames(5);
            Assert.NotEqual(Vector2.zero, hero.Parent.CSRigidbody.Velocity);

            // An enemy spawned at the world origin is the attack's source. TakeDamage is delivered
            // by SendMessage with that enemy and an amount of 1.
            var owp = Enemy(Vector2.zero);
            hero.CharacterDamage.SendMessage("TakeDamage", new CrossingSouls.Combat.AttackInfo(owp, 1f));

            // The hit zeroes velocity at once and forbids movement. With D still held, velocity is
            // still zero three frames later.
            Assert.Equal(Vector2.zero, hero.Parent.CSRigidbody.Velocity);
            Assert.True(hero.CharacterController.MovementForbidden);
            Engine.Frames(3);
            Assert.Equal(Vector2.zero, hero.Parent.CSRigidbody.Velocity);     // input ignored while damaged
        }

        [Fact]
        public void WalkingOffALedgeDropsTheShadowALevelAndTheHeroFallsAndLands()
        {
            Game();
            var tm = Map();
            // Layer 1 gets floor over columns 0 to 4, so column 4 is the block's last column and
            // the hero at (3, 4) walks off its right side.
            for (int x = 0; x <= 4; x++)
                for (int y = 0; y < 12; y++)
                    tm.Map.SetTile(x, y, 1, Floor);                          // a raised block on level 1
            var hero = HeroWorld.Hero(Cell(3, 4));
            var rb = hero.Parent.CSRigidbody;
            var pwp = hero.Parent.PlayerWorldPosition;
            Tile landedOn = null;
            rb.OnSpriteLanded += t => landedOn = t;
            // TraslateTo places the hero at tile (3, 4) on level 1, so after one frame his shadow
            // stands on the raised block.
            rb.TraslateTo(Cell(3, 4), 1);
            Engine.Frame();
            Assert.Equal(1, pwp.ShadowLevel);

            Engine.SetKey(KeyCode.D, true);
            // Walks right until the shadow level changes, capped at 60 frames so the loop ends
            // even if the level never changes.
            for (int i = 0; i < 60 && pwp.ShadowLevel == 1; i++)
                Engine.Frame();
            Engine.SetKey(KeyCode.D, false);
            // After stepping off, the shadow is on level 0 and one tile lower, in row 3, while the
            // sprite is still more than 0.5 above it. 60 frames later the sprite is down and
            // OnSpriteLanded has fired with a tile.
            Assert.Equal(0, pwp.ShadowLevel);
            Assert.Equal(3, rb.CurrentTile.Y);                                // the shadow moved one tile down
            Assert.True(pwp.SpriteHeight > 0.5f);                             // the body stays up, then falls

            Engine.Frames(60);
            Assert.Equal(0f, pwp.SpriteHeight);
            Assert.NotNull(landedOn);
        }
    }
}
