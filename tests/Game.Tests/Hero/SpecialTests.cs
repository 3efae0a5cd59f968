/*
 * Checks Charlie's dash. Pressing right and Space in the same frame starts the Dashing Start
 * animation with gravity at zero, and 30 frames later Charlie is expected to stand grounded and
 * still on a floor tile ahead.
 */
using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;

namespace Tests.Hero
{
    public class SpecialTests : EngineTest
    {
        static CharacterManager Charlie(TileManager tm)
        {
            return HeroWorld.Hero(Cell(1, 3), CharacterNames.Charlie);
        }

        /// <summary>
        /// One frame runs before D and Space go down together for a single frame. The 30 frames at
        /// the end give the dash time to finish before the caller asserts.
        /// </summary>
        static void Dash(CharacterManager charlie)
        {
            Engine.Frame();
            Engine.SetKey(KeyCode.D, true);
            Engine.SetKey(KeyCode.Space, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.D, false);
            Engine.SetKey(KeyCode.Space, false);
            Assert.True(charlie.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Dash.Dashing Start"));
            Assert.Equal(0f, charlie.Parent.CSRigidbody.gravityScale);
            Engine.Frames(30);
        }

        [Fact]
        public void CharlieDashesJumpForceAheadOntoTheFloorTileThere()
        {
            Game();
            // On this 14 by 8 map Charlie starts at tile (1, 3), so the accepted landing tiles 7
            // and 8 lie six or seven columns to his right.
            var tm = Map(14, 8);
            var charlie = Charlie(tm);
            Dash(charlie);
            Tile landed = charlie.Parent.CSRigidbody.CurrentTile;
            Assert.Equal(3, landed.Y);
            Assert.InRange(landed.X, 7, 8);                                      // tile 7 lies 4 units ahead; one fixed step may overshoot
            Assert.Equal(Vector2.zero, charlie.Parent.CSRigidbody.Velocity);
            Assert.Equal(CSCharacterController.States.Grounded, charlie.CharacterController.State);
        }
    }
}
