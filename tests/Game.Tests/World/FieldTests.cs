/*
 * Tests three trigger fields that act on the hero. HeroWithBody gives the hero a small map, a
 * CSRigidbody and a circle collider under Shadow, and Field makes an inactive trigger box at a
 * point. The laser wall must hurt only on entry in the Playing state, record one hit on a
 * HitTaker, play its damage clip and move its hit effect to the contact. The stun area must cancel
 * velocity while the hero is inside, release him on exit and fade after effectTime. The
 * antigravity floor must lift and slow the hero.
 */
using CrossingSouls;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    /// <summary>Fields that act on the hero: laser walls, areas of effect, antigravity floors.</summary>
    public class FieldTests : EngineTest
    {
        /// <summary>A minimal hero with the body (CSRigidbody on "Shadow/Collider") its prefab holds, on a small map.</summary>
        static RealmPlayer HeroWithBody(Vector2 at)
        {
            Tests.Enemies.World.Map(20, 20);
            RealmPlayer hero = MakeHero(at);
            GameObject shadow = hero.transform.Find("Shadow").gameObject;
            shadow.AddComponent<SpriteRenderer>();
            Child(shadow, "Collider", true, typeof(CircleCollider2D));
            // Assigned by reflection to the hero's CSRigidbody member, which the tests then read
            // through hero.CSRigidbody.
            Set(hero, "CSRigidbody", hero.gameObject.AddComponent<CSRigidbody>());
            return hero;
        }

        static GameObject Field(string name, Vector2 at)
        {
            // Inactive, so each test can add components and set fields before the field first
            // runs.
            GameObject go = Child(null, name, false, typeof(BoxCollider2D));
            go.transform.position = at;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            return go;
        }

        [Fact]
        public void Laser_wall_hurts_the_hero_on_entry_while_playing_and_sounds_at_the_hit()
        {
            // The test starts outside the Playing state, so the first entry must be ignored.
            GameState(GameManager.States.Cutscene);
            var hero = MakeHero(new Vector2(10, 10));
            // A tagged trigger on the DamageArea layer with a HitTaker that records every hit it
            // receives.
            var damageArea = Child(hero.gameObject, "DamageArea", true, typeof(BoxCollider2D), typeof(HitTaker));
            damageArea.tag = "Player";
            damageArea.layer = LayerMask.NameToLayer("DamageArea");
            damageArea.GetComponent<BoxCollider2D>().isTrigger = true;
            GameObject go = Placed("LaserWall", Vector2.zero, new Vector2(1, 1));
            go.AddComponent<AudioSource>();
            // Looked up by name in the assembly that holds AntigravityFloor.
            var wall = go.AddComponent(typeof(AntigravityFloor).Assembly.GetType("LaserWall"));   // internal class
            AudioClip clip = Clip();
            var fx = new GameObject("HitFX").AddComponent<ParticleSystem>();
            Set(wall, "damageClip", clip);
            Set(wall, "hitFX", fx);
            go.SetActive(true);
            var taker = damageArea.GetComponent<HitTaker>();

            MoveHero(hero, Vector2.zero);
            Engine.Frames(3);
            // Entering during the cutscene records no hit.
            Assert.Empty(taker.Hits);
            // The hero leaves before the state changes, so the next move is a new entry.
            MoveHero(hero, new Vector2(10, 10));
            Engine.Frames(3);
            GameState(GameManager.States.Playing);
            MoveHero(hero, new Vector2(0.2f, 0));
            Engine.Frames(3);
            // Entering while Playing records exactly one hit, made by the wall itself.
            Assert.Single(taker.Hits);
            Assert.Same(go.GetComponent<ObjectWorldPosition>(), taker.Hits[0].Attacker);
            Assert.Same(clip, go.GetComponent<AudioSource>().clip);
            Assert.True(go.GetComponent<AudioSource>().isPlaying);
            // The hit effect is moved to the hero's x of 0.2, checked to three decimals.
            Assert.Equal(0.2f, fx.transform.position.x, 3);
        }

        [Fact]
        public void Stun_area_holds_a_grounded_living_hero_and_lets_go_on_exit_then_fades_after_its_time()
        {
            GameState(GameManager.States.Playing);
            RealmPlayer hero = HeroWithBody(new Vector2(10, 10));
            GameObject go = Field("Stun", new Vector2(3, 3));
            // Each state's clip lasts 0.2 s, which bounds how long the fade takes before the
            // object goes.
            Animator animator = Animated(go, 0.2f, "Idle", "Disappearing");
            animator.runtimeAnimatorController.AddTransition("Idle", "Disappearing", "Disappear", true);
            var stun = go.AddComponent<AreaOfEffectStun>();
            Set(stun, "effectTime", 1f);
            go.SetActive(true);
            Engine.Frame();

            hero.CSRigidbody.SetVelocity(new Vector2(0.1f, 0));
            MoveHero(hero, new Vector2(3, 3));
            Engine.Frames(4);
            // The accumulated velocity is the exact negative of the velocity, so the two cancel;
            // the next check shows there was velocity to cancel.
            Assert.Equal(-hero.CSRigidbody.Velocity, hero.CSRigidbody.AccumulatedVelocity);
            Assert.NotEqual(Vector2.zero, hero.CSRigidbody.AccumulatedVelocity);
            MoveHero(hero, new Vector2(10, 10));
            Engine.Frames(2);
            // Leaving the area clears the cancelling velocity.
            Assert.Equal(Vector2.zero, hero.CSRigidbody.AccumulatedVelocity);

            Assert.False(animator.GetBool("Disappear"));
            Engine.Frames(60);
            // After about one second (effectTime), the Disappear trigger has moved the animator
            // into Disappearing, but the object is still active.
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Disappearing"));   // the trigger's transition
            Assert.True(go.activeSelf);
            Engine.Frames(20);
            // Twenty more frames, past the 0.2 s clip, and the area has deactivated itself.
            Assert.False(go.activeSelf);
        }

        [Fact]
        public void Antigravity_floor_lifts_a_hero_near_the_ground_and_damps_his_speed()
        {
            GameState(GameManager.States.Playing);
            RealmPlayer hero = HeroWithBody(new Vector2(10, 10));
            var floor = Field("Antigravity", new Vector2(3, 3)).AddComponent<AntigravityFloor>();
            Set(floor, "force", 2f);
            // A 4 by 4 box centred on (3, 3), which contains the hero once he is moved there.
            floor.GetComponent<BoxCollider2D>().size = new Vector2(4, 4);
            floor.gameObject.SetActive(true);
            hero.CSRigidbody.SetVelocity(new Vector2(8, 0));
            MoveHero(hero, new Vector2(3, 3));
            Engine.Frames(4);

            // A starting speed of 8 falls below 5 within four frames inside the floor.
            Assert.True(hero.CSRigidbody.Velocity.magnitude < 5f);
            Assert.True(hero.PlayerWorldPosition.SpriteHeight > 0f);
        }
    }
}
