/*
 * Tests smaller world props, each built from plain objects and reflection in the shape its
 * component looks up, then driven frame by frame through the engine host. They cover a realm-gated
 * spawn area, the baseball tutorial's pitching and quest, a ball's enabled state across save and
 * load, and a laser's grow and shrink cycle. The save test reads SerializedManager's private
 * registry to see what registered.
 */
using System.Collections.Generic;
using System.Reflection;
using ArcadeBeats.Pools;
using CrossingSouls;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using VoxelBusters.RuntimeSerialization;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class PropTests : EngineTest
    {
        [Fact]
        public void Area_spawns_its_objects_once_for_a_hero_of_its_realm()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(new Vector2(10, 10));
            int fired = 0;
            var action = new UnityEvent();
            // Both areas share this event, so a final count of one also shows that the Duat area
            // never fired.
            action.AddListener(() => fired++);
            GameObject Area(Vector2 at, Realms realm, GameObject spawn)
            {
                // Built inactive so the fields below are set before the spawner's setup runs on
                // SetActive; the body lets the child trigger's messages reach it.
                GameObject go = Body(Child(null, "Area", false, typeof(ObjectWorldPosition)));
                go.transform.position = at;
                Child(go, "Shadow");
                Child(go, "InteractiveArea", true, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().isTrigger = true;
                var spawner = go.AddComponent<ActivateObjectArea>();
                Set(spawner, "realm", realm);
                Set(spawner, "Objects", new List<GameObject> { spawn });
                Set(spawner, "spawnDelay", 0.5f);
                Set(spawner, "actionEvent", action);
                go.SetActive(true);
                return go;
            }
            GameObject enemy = Child(null, "Enemy", false), ghost = Child(null, "Ghost", false), living = Area(Vector2.zero, Realms.Living, enemy);
            Area(new Vector2(5, 5), Realms.Duat, ghost);

            // The hero is Living, so standing in the Duat area for 40 frames leaves its ghost
            // inactive.
            MoveHero(hero, new Vector2(5, 5));
            Engine.Frames(40);
            Assert.False(ghost.activeSelf);
            // Entering the Living area disables its trigger within 10 frames, so it cannot fire
            // again, while spawnDelay 0.5 keeps the enemy inactive until the next 30 frames have
            // run.
            MoveHero(hero, Vector2.zero);
            Engine.Frames(10);
            Assert.False(living.transform.Find("InteractiveArea").GetComponent<Collider2D>().enabled);
            Assert.False(enemy.activeSelf);
            Engine.Frames(30);
            Assert.True(enemy.activeSelf);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void Baseball_tutorial_pitches_and_five_returns_win_the_quest()
        {
            Tests.Enemies.World.Playing();
            Tests.Enemies.World.Map(12, 12);
            GameObject ball = Tests.Enemies.World.Entity("Ball", Vector2.zero, 0, typeof(Projectile));
            ball.transform.Find("Shadow/Collider").tag = "Projectile";
            ball.GetComponent<Projectile>().attackInfo = new CrossingSouls.Combat.AttackInfo(null, 1f);
            Set(ball.GetComponent<Projectile>(), "ignoreTags", "");
            GameObject go = Child(null, "Dad", false, typeof(BoxCollider2D));
            go.transform.position = new Vector2(3, 6);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            var dad = go.AddComponent<ChrisTutorial>();
            // Its controller's reactions layer: the pitch clip's event throws the ball, then the layer is back to none.
            var pitch = new AnimationClip { length = 0.05f };
            pitch.AddEvent(new AnimationEvent { functionName = "Shoot", time = 0.025f });
            var states = new RuntimeAnimatorController();
            states.AddLayer("Reactions");
            states.AddState("None", null, null, 1);
            states.AddState("Reaction 01", pitch, null, 1);
            states.AddExitTransition("Reaction 01", "None", 1f, 1);
            dad.animator = go.AddComponent<Animator>();
            dad.animator.runtimeAnimatorController = states;
            // Balls come 0.1 s apart in rows of three, with 0.5 s between rows; the shooter sits 2
            // units below Dad, at y 4.
            dad.delay = dad.timeBetweenBalls = 0.1f;
            dad.timeBetweenWaves = 0.5f;
            dad.ballsPerRow = 3;
            GameObject shooter = Child(go, "Shooter", true, typeof(StaticShooter));
            shooter.transform.localPosition = new Vector2(0, -2);
            shooter.GetComponent<StaticShooter>().projectilePrefab = ball;
            go.SetActive(true);

            Engine.Frames(8);
            // Layer 1 is Reactions, so Dad is already pitching after 8 frames.
            Assert.True(dad.animator.GetCurrentAnimatorStateInfo(1).IsName("Reaction 01"));
            var pitched = new List<Projectile>();
            Engine.Frames(57);                                            // a wave of three pitches, its pause, two more
            // Only active balls below the shooter's y of 4 count, that is, balls already pitched
            // away from Dad.
            pitched.AddRange(System.Array.FindAll(Object.FindObjectsOfType<Projectile>(), p => p.gameObject.activeInHierarchy && p.transform.position.y < 4));
            Assert.Equal(5, pitched.Count);
            foreach (Projectile p in pitched)
            {
                // This is checked before each return, so the quest succeeds only once the fifth
                // ball has been sent back to Dad's position.
                Assert.NotEqual(QuestState.Success, QuestLog.GetQuestState("ST_lvl01_01_BaseballDad"));
                p.GetComponent<CSRigidbody>().TraslateTo(go.transform.position);
                Engine.Frames(2);
                p.gameObject.SetActive(false);
            }
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("ST_lvl01_01_BaseballDad"));
        }

        [Fact]
        public void Ball_once_disabled_stays_disabled_after_a_load()
        {
            Serialized_VerminWesternBall Ball(string id)
            {
                var ball = Child(null, "Ball", false).AddComponent<Serialized_VerminWesternBall>();
                Set(ball, "_uniqueID", id);
                ball.gameObject.SetActive(true);
                return ball;
            }
            // The private static map from unique id to registered object, which an active ball
            // joins under its _uniqueID.
            var registered = (Dictionary<string, IRuntimeSerializable>)typeof(CrossingSouls.SaveSystem.SerializedManager)
                .GetField("objectsInScene", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var kept = Ball("ball-kept");
            var taken = Ball("ball-taken");
            Assert.Same(taken, registered["ball-taken"]);
            registered.Clear();
            taken.gameObject.SetActive(false);

            var loadedKept = Ball("kept-2");
            var loadedTaken = Ball("taken-2");
            // Each original's data goes into a fresh, active ball with another id: the kept copy
            // stays active and the taken copy turns itself off.
            RSManager.DeserializeData(RSManager.Serialize(kept), null, loadedKept);
            RSManager.DeserializeData(RSManager.Serialize(taken), null, loadedTaken);
            Assert.True(loadedKept.gameObject.activeSelf);
            Assert.False(loadedTaken.gameObject.activeSelf);
        }

        [Fact]
        public void Laser_beam_grows_with_its_damage_area_and_shrinks_off()
        {
            GameObject go = Placed("Laser", Vector2.zero, Vector2.one);
            Transform laser = Child(Child(go, "Sprite"), "Laser").transform;
            GameObject muzzle = Child(go, "Muzzle", false), area = Child(go, "Attack Area", false);
            Child(go, "Start Particles", true, typeof(ParticleSystem));
            var sfx = Child(go, "SFX", true, typeof(AudioSource)).GetComponent<AudioSource>();
            var beam = go.AddComponent<RayLaser>();
            beam.Overlay = Child(go, "Overlay", false);
            beam.startDealy = 0.1f;
            beam.overlayStartDealy = 0.2f;
            beam.laserOn = beam.laserIdle = Clip(0.1f);
            beam.laserOff = Clip(0.1f);
            go.SetActive(true);

            // By now the beam is fully grown: muzzle, damage area and overlay are on, and the
            // beam's x scale is at least 100.
            Engine.Frames(43);
            Assert.True(muzzle.activeSelf && area.activeSelf && beam.Overlay.activeSelf);
            Assert.True(laser.localScale.x >= 100);
            // The damage area's x scale tracks the beam's at 8 per 100, so a beam of 100 gives an
            // area of 8.
            Assert.Equal(laser.localScale.x * 8 / 100, area.transform.localScale.x, 3);
            Assert.InRange(laser.localScale.y, 0.8f, 1.1f);
            Assert.True(sfx.clip == beam.laserIdle && sfx.loop);

            // LaserOff swaps in the off clip at once; the shrink to zero height and the area and
            // overlay turning off follow within 30 frames.
            beam.LaserOff();
            Assert.Same(beam.laserOff, sfx.clip);
            Engine.Frames(30);
            Assert.True(laser.localScale.y <= 0);
            Assert.False(area.activeSelf || beam.Overlay.activeSelf);
        }
    }
}
