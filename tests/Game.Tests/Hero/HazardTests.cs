/*
 * Walks the hero onto a harmful lava tile and lands him in a void tile. Each time it checks the
 * damage state, the animator state, where he comes back and the health he loses. The lava is an
 * extra tile info appended to the map's set; the void is the map's own Void tile.
 */
using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using tk2dRuntime.TileMap;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;

namespace Tests.Hero
{
    public class HazardTests : EngineTest
    {
        /// <summary>
        /// Tile id of the lava: the index of the entry the test appends after the map's six.
        /// </summary>
        const int Lava = 6;

        [Fact]
        public void LavaDrownsTheHeroAndLandingOnTheVoidSwallowsHim()
        {
            Game();
            var tm = Map();
            // Copies the six infos and appends a Harmful entry at index 6, the tile that Lava
            // names.
            tm.Map.data.tileInfo = new System.Collections.Generic.List<TileInfo>(tm.Map.data.tileInfo)
                { new TileInfo { stringVal = "Harmful", intVal = 30 } }.ToArray();
            tm.Map.SetTile(6, 3, 0, Lava);
            tm.Map.SetTile(3, 6, 0, Void);
            var hero = HeroWorld.Hero(Cell(3, 3));
            var rb = hero.Parent.CSRigidbody;
            var animator = hero.CharacterAnimation.Animator;
            Engine.Frame();

            // Stepping onto column 5 first, and running a frame there, makes it the last floor
            // tile he returns to.
            rb.TraslateTo(Cell(5, 3), 0);
            Engine.Frame();
            rb.TraslateTo(Cell(6, 3), 0);                                    // onto the lava
            Engine.Frames(2);
            Assert.Equal(CharacterDamage.States.Drown, hero.CharacterDamage.State);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Drown"));   // the trigger's transition
            Engine.Frames(40);
            Assert.Equal(5, rb.CurrentTile.X);                               // back on the last floor tile
            // Lava costs 0.25 of the 3 health.
            Assert.Equal(2.75f, hero.CharacterHealth.CurrentHealth);

            Engine.Frames(60);                                               // the blink after reappearing
            // Row 5 is the floor cell just below the void at (3, 6).
            rb.TraslateTo(Cell(3, 5), 0);
            Engine.Frames(2);
            Engine.SetKey(KeyCode.Space, true);                              // jump over the void...
            Engine.SetKey(KeyCode.W, true);
            Engine.Frames(2);
            Engine.SetKey(KeyCode.Space, false);
            // For up to 60 frames in the air, W is released once he is over row 6, so the jump
            // comes down in the void and not past it.
            for (int i = 0; i < 60 && hero.CharacterController.State == CSCharacterController.States.InAir; i++)
            {
                if (rb.CurrentTile.Y == 6) Engine.SetKey(KeyCode.W, false);
                Engine.Frame();
            }
            Engine.SetKey(KeyCode.W, false);
            Engine.Frame();
            Assert.Equal(6, rb.CurrentTile.Y);                               // ...and land in it
            Assert.Equal(CharacterDamage.States.Dissappeared, hero.CharacterDamage.State);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("FallToVoid"));
            // The fall hides the shadow until he is put back on row 5, with another 0.25 health
            // gone.
            Assert.False(hero.Parent.PlayerWorldPosition.ShadowRenderer.enabled);
            Engine.Frames(40);
            Assert.Equal(5, rb.CurrentTile.Y);
            Assert.True(hero.Parent.PlayerWorldPosition.ShadowRenderer.enabled);
            Assert.Equal(2.5f, hero.CharacterHealth.CurrentHealth);
        }
    }
}
