/*
 * Builds a hero on a map and a crate with Shadow, Sprite and Collider children and an
 * ObjectWorldPosition. It checks the crate's level and depth, checks that the crate's collider
 * child turns off while the player's shadow level differs from the crate's, and checks how a jump
 * raises the player's level.
 */
using CrossingSouls;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;
using static Parts;

namespace Tests.Hero
{
    public class WorldPositionTests : EngineTest
    {
        [Fact]
        public void ObjectsOnAnotherLevelThanThePlayerTurnTheirCollidersOff()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            var crate = new GameObject("Crate");
            // The crate stays inactive until its children and shadow level are in place, so the
            // component finds them when it is activated.
            crate.SetActive(false);
            Child(crate, "Shadow").AddComponent<SpriteRenderer>();
            Child(crate, "Sprite");
            var box = Child(crate, "Collider");
            box.AddComponent<BoxCollider2D>();
            var owp = crate.AddComponent<ObjectWorldPosition>();
            Set(owp, "_shadowLevel", 1);
            crate.transform.position = new Vector3(1f, 2f, 0f);
            crate.SetActive(true);
            int disabled = 0;
            owp.OnTriggerDisable2D += c => disabled++;
            Engine.Frame();
            Assert.Equal(1, owp.CurrentLevel);                                   // never under the shadow's level
            // Taking one tile (0.64) from y = 2 gives 1.36, and 1.36 / 10000 = 0.000136.
            Assert.Equal((2f - 0.64f) / 10000f, crate.transform.position.z, 6);  // depth from the shadow's height

            var player = hero.Parent.PlayerWorldPosition;
            // Level 0 disables the collider child and raises OnTriggerDisable2D exactly once;
            // going back to level 1 reenables it.
            player.ShadowLevel = 0;
            Assert.False(box.activeSelf);
            Assert.Equal(1, disabled);
            player.ShadowLevel = 1;
            Assert.True(box.activeSelf);

            player.SpriteHeight = 0.7f;                                          // a jump lifts the current level
            // With shadow level 1, a sprite height of 0.7 puts the player on level 2, an altitude
            // of 1.
            Assert.Equal(2, player.CurrentLevel);
            Assert.Equal(1, player.Altitude);
        }
    }
}
