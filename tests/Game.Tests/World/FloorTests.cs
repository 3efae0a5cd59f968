/*
 * Drives two floor hazards through the engine harness and checks what they do to a hero built with
 * the WorldKit helpers. Each test sets the game to Playing and starts the hero far away at
 * (10,10). It then moves the hero onto a hazard and steps a few frames, so the trigger callbacks
 * run before the asserts. HitTaker records each AttackInfo that reaches the hero's damage area and
 * calls back the attack's acceptance hook, which lets the laser test read hit directions and count
 * hits.
 */
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    /// <summary>Stands in for the hero's CharacterDamage on its "DamageArea": takes the hit and accepts it.</summary>
    class HitTaker : MonoBehaviour
    {
        /// <summary>
        /// Grows by one entry per hit, in arrival order, so index 0 is the first hit and index 1
        /// the second.
        /// </summary>
        public List<AttackInfo> Hits = new List<AttackInfo>();

        /// <summary>
        /// Records the attack first. When the attack carries an acceptance callback, it then
        /// reports the hit as accepted, passing the nearest ObjectWorldPosition up the hierarchy,
        /// which is the hero's.
        /// </summary>
        void TakeDamage(AttackInfo attack)
        {
            Hits.Add(attack);
            if (attack.OnAttackAccepted != null)
                attack.OnAttackAccepted(GetComponentInParent<ObjectWorldPosition>(), attack);
        }
    }

    public class FloorTests : EngineTest
    {
        [Fact]
        public void Fire_floor_lights_for_the_hero_and_health_changer_moves_health_on_entry()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(new Vector2(10, 10));
            CharacterHealth health = HeroHealth(hero, 4, 6);
            var fire = new GameObject("Fire");
            // Fire and its FireFloor child start inactive, so FireFloor's Awake waits until the
            // flames child is in place. From then on, flames.activeSelf is read as the floor's lit
            // state.
            fire.SetActive(false);
            fire.AddComponent<BoxCollider2D>().isTrigger = true;
            var flames = new GameObject("FireFloor");
            flames.SetActive(false);
            flames.transform.SetParent(fire.transform, false);
            fire.AddComponent<FireFloor>();
            fire.SetActive(true);
            var poison = new GameObject("Poison");
            poison.transform.position = new Vector2(5, 0);
            poison.AddComponent<HealthChanger>().amount = -1;
            poison.GetComponent<BoxCollider2D>().isTrigger = true;

            // A second Player-tagged trigger on the interactive layer also sits on the fire at the
            // origin. Three frames later the flames are still off, so this stranger alone does not
            // light them.
            var stranger = new GameObject("Stranger");
            stranger.tag = "Player";
            stranger.layer = LayerMask.NameToLayer("InteractiveArea");
            stranger.AddComponent<BoxCollider2D>().isTrigger = true;
            Engine.Frames(3);
            Assert.False(flames.activeSelf);

            // At the origin the hero overlaps the fire trigger, which turns the flames on.
            MoveHero(hero, Vector2.zero);
            Engine.Frames(3);
            Assert.True(flames.activeSelf);

            // At (5,0) the hero enters the poison trigger, and the changer's amount of -1 takes
            // health from 4 to 3.
            MoveHero(hero, new Vector2(5, 0));
            Engine.Frames(3);
            Assert.Equal(3, health.CurrentHealth);
        }

        [Fact]
        public void Laser_pushes_a_grounded_hero_away_at_each_hit_plays_its_sound_and_lets_a_jumping_one_pass()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(new Vector2(10, 10));
            // The hero's damage area is built by hand as a Player-tagged trigger on the DamageArea
            // layer, parented to the hero. Its HitTaker receives the laser's attacks.
            var damageArea = new GameObject("DamageArea");
            damageArea.tag = "Player";
            damageArea.layer = LayerMask.NameToLayer("DamageArea");
            damageArea.AddComponent<BoxCollider2D>().isTrigger = true;
            damageArea.transform.SetParent(hero.transform, false);
            var taker = damageArea.AddComponent<HitTaker>();

            var rail = new GameObject("Laser Horizontal");
            var a = new GameObject("A").transform;
            var b = new GameObject("B").transform;
            b.position = new Vector2(0, 0.5f);
            GameObject go = Placed("Laser", Vector2.zero, new Vector2(1, 1));
            go.transform.SetParent(rail.transform);
            go.AddComponent<AudioSource>();
            var laser = go.AddComponent<Laser>();
            laser.pointA = a;
            laser.pointB = b;
            laser.damageClip = new AudioClip();
            laser.hitFX = new GameObject("HitFX").AddComponent<ParticleSystem>();
            go.SetActive(true);

            // At -0.4 the hero stands just left of the laser, so the push must point left with no
            // vertical part. Standing at +0.4 later must push right.
            MoveHero(hero, new Vector2(-0.4f, 0));
            Engine.Frames(3);
            Assert.Single(taker.Hits);
            Assert.True(taker.Hits[0].AttackDirection.x < 0f);           // away from where the laser stands...
            Assert.Equal(0f, taker.Hits[0].AttackDirection.y);
            Assert.Same(laser.damageClip, go.GetComponent<AudioSource>().clip);
            // Leaving and coming back is what produces the second hit, because each entry counts
            // as one contact here.
            MoveHero(hero, new Vector2(10, 10));
            Engine.Frames(3);
            MoveHero(hero, new Vector2(0.4f, 0));
            Engine.Frames(3);
            Assert.True(taker.Hits[1].AttackDirection.x > 0f);           // ...at each hit

            MoveHero(hero, new Vector2(10, 10));
            Engine.Frames(3);
            // A sprite height of 0.5 raises the hero off the ground. Crossing the beam again
            // leaves the count at two, so the raised hero passes unhurt.
            hero.PlayerWorldPosition.SpriteHeight = 0.5f;
            MoveHero(hero, Vector2.zero);
            Engine.Frames(3);
            Assert.Equal(2, taker.Hits.Count);
        }
    }
}
