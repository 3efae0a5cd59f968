using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;

namespace Tests.Hero
{
    public class MovementTests : EngineTest
    {
        [Fact]
        public void HeroWalksWithTheStickAndStopsAtAWallTile()
        {
            Game();
            var tm = Map();
            tm.Map.SetTile(6, 3, 0, Wall);
            var hero = HeroWorld.Hero(Cell(3, 3));
            var rb = hero.Parent.CSRigidbody;
            Engine.Frame();
            float x0 = rb.CurrentPosition.x;

            Engine.SetKey(KeyCode.D, true);
            Engine.Frames(10);
            Assert.Equal(Vector2.right * 2f, rb.Velocity);               // movementSpeed
            Assert.True(rb.CurrentPosition.x > x0);
            Engine.Frames(60);
            Assert.Equal(6 * T - 0.24f, rb.CurrentPosition.x, 3);         // shadow's right edge against the wall tile

            Engine.SetKey(KeyCode.D, false);
            Engine.Frames(2);
            Assert.Equal(Vector2.zero, rb.Velocity);
        }
    }
}
