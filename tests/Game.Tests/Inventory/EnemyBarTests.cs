/*
 * Spawns an enemy with 3 health two units right of the hero and checks the HUD enemy bar. The bar
 * stays hidden until a hit, then shows the enemy's name and health, and it hides three seconds
 * after the last hit.
 */
using CrossingSouls.HUD;
using Tests.Enemies;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Inventory
{
    /// <summary>The HUD's enemy health bar in the booted game.</summary>
    public class EnemyBarTests : EngineTest
    {
        [Fact]
        public void A_hit_enemy_shows_its_name_and_health_for_three_seconds_after_the_last_hit()
        {
            NewGame();
            var bar = HUDController.EnemyHealth;
            var enemy = EnemyTests.Enemy(HeroAt() + Vector2.right * 2f, 3f);
            Engine.Frames(2);
            // Two frames without a hit leave the bar hidden.
            Assert.False(bar.panel.gameObject.activeSelf);

            EnemyTests.Hit(enemy, 1f);
            Assert.True(bar.panel.gameObject.activeSelf);
            Assert.Equal("Skeleton", bar.name.text);
            Assert.Equal(3f, bar.health.maxValue);
            // A hit of 1 against a maximum of 3 leaves 2.
            Assert.Equal(2f, bar.health.value);
            // 120 frames are two seconds at the 60 frames per second that the later comment
            // implies.
            Engine.Frames(120);
            EnemyTests.Hit(enemy, 1f);
            Assert.Equal(1f, bar.health.value);
            Engine.Frames(120);
            Assert.True(bar.panel.gameObject.activeSelf); // 4 s after the first hit, 2 s after the last
            // 120 + 66 = 186 frames after the last hit is 3.1 s, past the three-second limit.
            Engine.Frames(66);
            Assert.False(bar.panel.gameObject.activeSelf);
        }
    }
}
