/*
 * Tests the DestructibleObject subclasses and an ItemDropper. The generic Prop builder adds the
 * usual children, extra inactive parts by name, and one HitDebris set whose only debris is a Chip
 * object shared across calls through _chip. Hits arrive as TakeDamage messages from attackers
 * tagged as each case needs. Active counts live objects by exact name, so the tests can see what
 * was shown or spawned.
 */
using System;
using System.Linq;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class DestructibleVariantTests : EngineTest
    {
        /// <summary>A breakable prop as its prefab holds it, with "DamageArea", "Collider", "SFX/Audio FX", the given (inactive) children and one debris set.</summary>
        GameObject _chip;

        T Prop<T>(int hits, params string[] parts) where T : DestructibleObject
        {
            GameObject go = Placed("Prop", Vector2.zero, new Vector2(1, 1));
            Drawn(Child(go, "Sprite"));
            Child(go, "DamageArea");
            Child(go, "Collider", true, typeof(BoxCollider2D));
            Child(Child(go, "SFX"), "Audio FX", true, typeof(AudioSource));
            // Extra parts start inactive, so the tests can see the prop switch them on.
            foreach (string p in parts) Child(go, p, false);
            go.AddComponent<Animator>();
            var prop = go.AddComponent<T>();
            Set(prop, "hitsToDestroy", hits);
            // HitDebris is a non-public nested type, so a one-element array of it is built and
            // filled by reflection.
            Type debris = typeof(DestructibleObject).GetNestedType("HitDebris", System.Reflection.BindingFlags.NonPublic);
            var set = Array.CreateInstance(debris, 1);
            set.SetValue(Activator.CreateInstance(debris), 0);
            Set(set.GetValue(0), "debris", new[] { _chip = _chip ?? Child(null, "Chip", false) });
            Set(prop, "hitDebris", set);
            return prop;
        }

        static AttackInfo Attack(string tag)
        {
            GameObject go = Placed("Attacker", new Vector2(20, 20), new Vector2(0.1f, 0.1f));
            go.tag = tag;
            go.SetActive(true);
            var attack = new AttackInfo();
            attack.ConfigureAttack(go.GetComponent<ObjectWorldPosition>(), Vector2.right);
            return attack;
        }

        /// <summary>
        /// Counts objects named exactly as given that are active in the hierarchy; inactive ones
        /// such as a template are not counted.
        /// </summary>
        static int Active(string name) { return UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name && t.gameObject.activeInHierarchy); }

        [Fact]
        public void Explosive_prop_leaves_its_print_and_its_blast_area_for_its_time()
        {
            GameState(GameManager.States.Playing);
            var prop = Prop<DestructibleObjectExplosive>(1, "AttackArea", "Floor Print");
            // The blast area should last half a second: present after 10 frames, gone after 50,
            // while the print stays.
            Set(prop, "dissapearTime", 0.5f);
            prop.gameObject.SetActive(true);
            Engine.Frame();

            prop.gameObject.SendMessageUpwards("TakeDamage", Attack("Player"));
            Engine.Frames(10);
            Transform t = prop.transform;
            Assert.True(t.Find("Floor Print").gameObject.activeSelf);
            Assert.True(t.Find("AttackArea").gameObject.activeSelf);
            Assert.False(t.Find("DamageArea").gameObject.activeSelf);
            // The collider is disabled in place rather than its object deactivated.
            Assert.False(t.Find("Collider").GetComponent<Collider2D>().enabled);
            Assert.True(prop.UnableToTarget);
            Engine.Frames(40);
            Assert.False(t.Find("AttackArea").gameObject.activeSelf);
            Assert.True(t.Find("Floor Print").gameObject.activeSelf);
        }

        [Fact]
        public void Duat_stone_breaks_only_for_the_boss_and_hurts_Major_Duat()
        {
            Tests.Enemies.EnemyTests.Level();
            // An enemy with BossDamage, renamed to the name the stone is expected to look for.
            var major = Tests.Enemies.EnemyTests.Enemy(new Vector2(5, 5), 10f, null, typeof(BossDamage));
            major.name = "Major Duat";
            var bb = major.GetComponent<NodeCanvas.Framework.Blackboard>();
            // Health lives on the blackboard as _currentHealth, starting at 10.
            bb.AddVariable("_currentHealth", 10f);
            Engine.Frames(2);
            var stone = Prop<DestructibleDuatStone>(1, "Shadow");
            // The stone's own attack of 4 damage: 10 - 4 = 6 after it breaks.
            stone.Attackinfo = new AttackInfo(null, 4f);
            stone.gameObject.SetActive(true);
            Engine.Frame();

            stone.gameObject.SendMessageUpwards("TakeDamage", Attack("Player"));
            Assert.Equal(10f, bb.GetValue<float>("_currentHealth"));
            Assert.True(stone.transform.Find("Collider").gameObject.activeSelf);
            // A Player hit leaves the stone whole and the boss unhurt, yet exactly one Chip is
            // active, so debris is shown even for a hit that does not break it.
            Assert.Equal(1, Active("Chip"));

            // Only a Boss-tagged hit breaks the stone.
            stone.gameObject.SendMessageUpwards("TakeDamage", Attack("Boss"));
            Assert.Equal(6f, bb.GetValue<float>("_currentHealth"));
            Assert.True(stone.GetComponent<Animator>().GetBool("Destroy"));
            Assert.False(stone.transform.Find("Collider").gameObject.activeSelf);
            Assert.False(stone.transform.Find("DamageArea").gameObject.activeSelf);
        }

        [Fact]
        public void Dropper_leaves_its_item_by_the_chance_of_the_heros_health_bucket()
        {
            GameState(GameManager.States.Playing);
            // The hero's health is 10 of a maximum of 100.
            CharacterHealth health = HeroHealth(MakeHero(new Vector2(9, 9)), 10f, 100f);
            GameObject potion = Child(null, "Potion", false);
            UnityEngine.Random.InitState(2); // a known draw: the 0% bucket drops on a 0 alone
            foreach (float hp in new[] { 10f, 100f })
            {
                // Set before each prop breaks, so the dropper reads 10 health on the first pass
                // and 100 on the second.
                Set(health, "_currentHealth", hp);
                var prop = Prop<DestructibleObject>(1);
                var dropper = prop.gameObject.AddComponent<ItemDropper>();
                Set(dropper, "item", potion);
                // Only the first of the five chances is non-zero, at 100.
                Set(dropper, "probability", new LifeProbability(100, 0, 0, 0, 0));
                prop.gameObject.SetActive(true);
                Engine.Frame();
                prop.gameObject.SendMessageUpwards("TakeDamage", Attack("Player"));
                Engine.Frames(10);
            }
            // Of the two passes, exactly one left an active Potion.
            Assert.Equal(1, Active("Potion"));
        }
    }
}
