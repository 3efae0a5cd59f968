/*
 * Checks healing from world pickups and from the health potion item. Recovery places a
 * RecoveryItem at a given level and sets its attribute, amount and sound by reflection. The tests
 * then move a hero onto it and check both health and whether the pickup was destroyed. One pickup
 * is assembled the way its prefab holds it on a booted first level, and the potion test calls
 * UseItem directly with the hero alive, dead and at full health.
 */
using CrossingSouls;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class PickupTests : EngineTest
    {
        static RecoveryItem Recovery(Attributes attribute, float amount, int level)
        {
            GameObject go = Placed("Heart", Vector2.zero, new Vector2(1, 1), level);
            // The pickup gets InteractiveArea and Sprite children before RecoveryItem is added,
            // and is switched on only after its fields are set.
            foreach (string child in new[] { "InteractiveArea", "Sprite" })
                new GameObject(child).transform.SetParent(go.transform, false);
            var item = go.AddComponent<RecoveryItem>();
            Set(item, "recoveredAttribute", attribute);
            Set(item, "amountRecovered", amount);
            Set(item, "sfx", new AudioClip());
            go.SetActive(true);
            return item;
        }

        [Fact]
        public void Health_pickup_heals_a_hero_within_one_level_and_goes_away()
        {
            GameState(GameManager.States.Playing);
            // The hero is on level 2, so the pickup at the origin on level 1 is within one level.
            // It heals 2, taking health from 2 to 4, and is destroyed.
            var hero = MakeHero(new Vector2(10, 10), level: 2);
            CharacterHealth health = HeroHealth(hero, 2, 6);
            var far = Recovery(Attributes.Health, 2, 0);
            far.transform.position = new Vector2(-10, -10);
            var near = Recovery(Attributes.Health, 2, 1);

            MoveHero(hero, Vector2.zero);
            Engine.Frames(3);
            Assert.Equal(4, health.CurrentHealth);
            Assert.True(near == null);

            // The pickup at (-10,-10) is on level 0, two levels below the hero, so health stays 4
            // and the object remains.
            MoveHero(hero, new Vector2(-10, -10));
            Engine.Frames(3);
            Assert.Equal(4, health.CurrentHealth);
            Assert.False(far == null);
        }

        [Fact]
        public void A_health_pickup_heals_the_booted_hero_by_its_amount_once()
        {
            CharacterManager hero = BootedTests.PlayFirstLevel();
            hero.CharacterHealth.SetCurrentHealth(5f);
            // As its prefab holds it: a body, and the trigger on its interactive area, that both of the hero's areas
            // tagged Player overlap.
            GameObject go = Body(Child(null, "Heart", false, typeof(ObjectWorldPosition)));
            go.transform.position = hero.CharacterDamage.transform.position;
            Child(go, "Shadow");
            Child(go, "Sprite");
            var area = Child(go, "InteractiveArea", true, typeof(BoxCollider2D));
            area.layer = LayerMask.NameToLayer("InteractiveArea");
            area.GetComponent<BoxCollider2D>().isTrigger = true;
            area.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
            var item = go.AddComponent<RecoveryItem>();
            Set(item, "recoveredAttribute", Attributes.Health);
            Set(item, "amountRecovered", 2f);
            Set(item, "sfx", new AudioClip());
            go.SetActive(true);
            Engine.Frames(3);

            Assert.True(go == null);
            // Health of 5 plus the amount of 2 gives 7, not 9, so the pickup heals once even
            // though two of the hero's areas overlap it.
            Assert.Equal(7f, hero.CharacterHealth.CurrentHealth);
        }

        [Fact]
        public void Health_potion_is_spent_only_when_it_heals()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(Vector2.zero);
            CharacterHealth health = HeroHealth(hero, 2, 6);
            var potion = ScriptableObject.CreateInstance<HealthItem>();

            // At health 2 out of 6, the potion heals 2 and returns true.
            Assert.True(potion.UseItem());
            Assert.Equal(4, health.CurrentHealth);

            InState(health, CharacterHealth.States.Dead);
            // A dead hero is not healed, so UseItem returns false and health stays at 4.
            Assert.False(potion.UseItem());
            Assert.Equal(4, health.CurrentHealth);

            InState(health, CharacterHealth.States.Alive);
            // Alive again but at the maximum of 6, the potion has nothing to heal and UseItem
            // returns false.
            Set(health, "_currentHealth", 6f);
            Assert.False(potion.UseItem());
        }
    }
}
