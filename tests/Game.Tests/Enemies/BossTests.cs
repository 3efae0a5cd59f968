/*
 * Checks how boss damage components keep health in the FSM blackboard. Boss builds an enemy with
 * 10 health and the given damage type, adds the _currentHealth variable its graph would define,
 * and runs two frames so the parts start. BossDamage takes each hit's full amount and sends the
 * graph a Taken Damage event. LibrarianDamage takes one point per hit and sets its book's Hit
 * bool.
 */
using CrossingSouls.Entity.Enemies;
using NodeCanvas.Framework;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class BossTests : EngineTest
    {
        // The boss's FSM graph defines "_currentHealth" (the graph asset's variable).
        static EnemyManager Boss(System.Type damage, System.Action<GameObject> parts = null)
        {
            var boss = EnemyTests.Enemy(World.Center(5, 3), 10f, null, damage, parts);
            boss.GetComponent<Blackboard>().AddVariable("_currentHealth", 10f);
            Engine.Frames(2);
            return boss;
        }

        [Fact]
        public void ABossKeepsItsHealthInItsGraphTellsTheGraphOfEachHitAndHidesItsBarAtZero()
        {
            var bar = EnemyTests.Level();
            var boss = Boss(typeof(BossDamage));
            var bb = boss.GetComponent<Blackboard>();

            EnemyTests.Hit(boss, 3f);
            // 10 less 3 leaves 7, both in the blackboard and on the level's health bar, and the
            // graph has received a Taken Damage event.
            Assert.Equal(7f, bb.GetValue<float>("_currentHealth"));
            Assert.Equal(7f, bar.health.value);
            Assert.Contains(boss.AI.graph.receivedEvents, e => e.name == "Taken Damage");

            EnemyTests.Hit(boss, 7f);
            // The remaining 7 brings health to 0, and the bar panel is hidden.
            Assert.Equal(0f, boss.EnemyDamage.CurrentHealth);
            Assert.False(bar.panel.gameObject.activeSelf);
        }

        [Fact]
        public void TheLibrarianLosesOnePointPerHitWhateverTheDamageAndItsBookReacts()
        {
            EnemyTests.Level();
            Animator book = null;
            var boss = Boss(typeof(LibrarianDamage), go =>
            {
                // The librarian's damage reacts on a Book animator under DamageArea, which has a
                // sprite.
                book = World.Part<Animator>(go.transform.Find("DamageArea"), "Book");
                World.Part<SpriteRenderer>(book.transform, "Sprite").sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            });

            EnemyTests.Hit(boss, 5f);
            EnemyTests.Hit(boss, 5f);
            // Two hits of 5 cost one point each, so 10 less 2 is 8, with one event per hit.
            Assert.Equal(8f, boss.GetComponent<Blackboard>().GetValue<float>("_currentHealth"));
            Assert.True(book.GetBool("Hit"));
            Assert.Equal(2, boss.AI.graph.receivedEvents.FindAll(e => e.name == "Taken Damage").Count);
        }
    }
}
