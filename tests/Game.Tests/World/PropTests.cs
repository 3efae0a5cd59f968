using System.Collections.Generic;
using System.Reflection;
using ArcadeBeats.Pools;
using CrossingSouls;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class PropTests : EngineTest
    {
        [Fact]
        public void Area_spawns_its_objects_after_the_delay_for_a_hero_of_its_realm_only_once()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(new Vector2(10, 10));
            GameObject Area(Vector2 at, Realms realm, List<GameObject> objects, UnityEvent action)
            {
                GameObject go = Placed("Area", at, new Vector2(1, 1));
                Object.DestroyImmediate(go.GetComponent<BoxCollider2D>());
                go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic; // its "InteractiveArea"'s messages reach it
                var area = new GameObject("InteractiveArea");
                area.AddComponent<BoxCollider2D>().isTrigger = true;
                area.transform.SetParent(go.transform, false);
                var spawner = go.AddComponent<ActivateObjectArea>();
                Set(spawner, "realm", realm);
                Set(spawner, "Objects", objects);
                Set(spawner, "spawnDelay", 0.5f);
                Set(spawner, "actionEvent", action);
                go.SetActive(true);
                return go;
            }
            var enemies = new List<GameObject> { new GameObject("Enemy 1"), new GameObject("Enemy 2") };
            enemies.ForEach(e => e.SetActive(false));
            var ghosts = new List<GameObject> { new GameObject("Ghost") };
            ghosts[0].SetActive(false);
            int fired = 0;
            var action = new UnityEvent();
            action.AddListener(() => fired++);
            GameObject living = Area(Vector2.zero, Realms.Living, enemies, action);
            Area(new Vector2(5, 5), Realms.Duat, ghosts, new UnityEvent());

            MoveHero(hero, new Vector2(5, 5));
            Engine.Frames(40);
            Assert.False(ghosts[0].activeSelf);
            MoveHero(hero, Vector2.zero);
            Engine.Frames(10);
            Assert.False(living.transform.Find("InteractiveArea").GetComponent<Collider2D>().enabled);
            Assert.False(enemies[0].activeSelf);
            Engine.Frames(30);
            Assert.True(enemies.TrueForAll(e => e.activeSelf));
            Assert.Equal(1, fired);
        }

        [Fact]
        public void Baseball_tutorial_pitches_on_its_animation_event_and_five_returned_balls_win_the_quest()
        {
            Tests.Enemies.World.Playing();
            Tests.Enemies.World.Map(12, 12);
            GameObject ball = Tests.Enemies.World.Entity("Ball", Vector2.zero, 0, typeof(Projectile));
            ball.transform.Find("Shadow/Collider").tag = "Projectile";
            ball.GetComponent<Projectile>().attackInfo = new CrossingSouls.Combat.AttackInfo(null, 1f);
            typeof(Projectile).GetField("ignoreTags", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ball.GetComponent<Projectile>(), "");

            var go = new GameObject("Dad");
            go.SetActive(false);
            go.transform.position = new Vector2(3, 6);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var controller = new RuntimeAnimatorController();
            controller.AddLayer("Base Layer");
            controller.AddLayer("Reactions");
            controller.AddState("Idle");
            controller.AddState("Reaction 01", null, null, 1);
            var dad = go.AddComponent<ChrisTutorial>();
            dad.animator = go.AddComponent<Animator>();
            dad.animator.runtimeAnimatorController = controller;
            dad.delay = 0.1f;
            dad.timeBetweenBalls = 0.1f;
            dad.timeBetweenWaves = 0.5f;
            dad.ballsPerRow = 3;
            var shooterGo = new GameObject("Shooter");
            shooterGo.transform.SetParent(go.transform, false);
            shooterGo.transform.localPosition = new Vector2(0, -2);
            shooterGo.AddComponent<StaticShooter>().projectilePrefab = ball;
            go.SetActive(true);

            Engine.Frames(10);
            Assert.True(dad.animator.GetCurrentAnimatorStateInfo(1).IsName("Reaction 01"));
            var pitched = new List<Projectile>();
            for (int i = 0; i < 5; i++)
            {
                dad.Shoot();
                Engine.Frames(5);
                Projectile shot = System.Array.Find(Object.FindObjectsOfType<Projectile>(), p => p.gameObject.activeInHierarchy && !pitched.Contains(p));
                Assert.True(shot.transform.position.y < 4);
                pitched.Add(shot);
            }
            for (int i = 0; i < 5; i++)
            {
                Assert.NotEqual(QuestState.Success, QuestLog.GetQuestState("ST_lvl01_01_BaseballDad"));
                pitched[i].GetComponent<CSRigidbody>().TraslateTo(go.transform.position);
                Engine.Frames(2);
                pitched[i].gameObject.SetActive(false);
            }
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("ST_lvl01_01_BaseballDad"));
        }

        [Fact]
        public void Radar_marks_a_target_prop_in_range_as_current_and_unmarks_it_when_it_leaves()
        {
            GameState(GameManager.States.Playing);
            RealmPlayer hero = MakeHero(Vector2.zero);
            var hudPrefab = new GameObject("TargetHud");
            hudPrefab.SetActive(false);
            var states = new RuntimeAnimatorController();
            states.AddLayer("Base Layer");
            foreach (string state in new[] { "Init", "Available", "Current" })
                states.AddState(state);
            hudPrefab.AddComponent<Animator>().runtimeAnimatorController = states;
            hudPrefab.AddComponent<TargetHud>();
            var radarGo = new GameObject("TargetRadar");
            radarGo.SetActive(false);
            radarGo.transform.SetParent(hero.transform, false);
            radarGo.AddComponent<AudioSource>();
            radarGo.AddComponent<CircleCollider2D>().isTrigger = true;
            radarGo.GetComponent<CircleCollider2D>().radius = 3f;
            var radar = radarGo.AddComponent<TargetRadar>();
            radar.targetableLayers = LayerMask.GetMask("Enemy");
            Set(radar, "targetHudPrefab", hudPrefab);
            Set(radar, "radarHud", new GameObject("RadarHud"));
            radarGo.SetActive(true);
            radar.Init();
            radar.ToggleRadar(true);

            GameObject go = Placed("Barrel", new Vector2(10, 10), new Vector2(0.5f, 0.5f));
            go.layer = LayerMask.NameToLayer("Enemy");
            var sprite = new GameObject("Sprite");
            sprite.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
            sprite.transform.SetParent(go.transform, false);
            var target = go.AddComponent<TargetObject>();
            go.SetActive(true);
            Engine.Frame();

            go.transform.position = new Vector2(1, 1);
            Engine.Frames(2);
            Assert.Equal(target.WorldPosition, radar.CurrentTarget.worldPosition);
            TargetHud hud = radar.CurrentTarget.hud;
            Assert.Same(sprite.transform, hud.transform.parent);
            Assert.True(hud.gameObject.activeSelf);
            Assert.True(hud.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Init"));
            Assert.True(hud.GetComponent<Animator>().GetBool("Current"));

            go.transform.position = new Vector2(10, 10);
            Engine.Frames(2);
            Assert.Null(radar.CurrentTarget);
            Assert.False(hud.gameObject.activeSelf);
        }

        [Fact]
        public void Ball_registers_for_saves_and_once_disabled_stays_disabled_after_a_load()
        {
            Serialized_VerminWesternBall Ball(string id)
            {
                var go = new GameObject("Ball");
                go.SetActive(false);
                var ball = go.AddComponent<Serialized_VerminWesternBall>();
                Set(ball, "_uniqueID", id);
                go.SetActive(true);
                return ball;
            }
            var registered = (Dictionary<string, VoxelBusters.RuntimeSerialization.IRuntimeSerializable>)typeof(CrossingSouls.SaveSystem.SerializedManager)
                .GetField("objectsInScene", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var kept = Ball("ball-kept");
            var taken = Ball("ball-taken");
            Assert.Same(taken, registered["ball-taken"]);
            registered.Remove("ball-kept");
            registered.Remove("ball-taken");
            taken.gameObject.SetActive(false);
            string keptData = VoxelBusters.RuntimeSerialization.RSManager.Serialize(kept);
            string takenData = VoxelBusters.RuntimeSerialization.RSManager.Serialize(taken);

            var loadedKept = Ball("ball-kept-2");
            var loadedTaken = Ball("ball-taken-2");
            VoxelBusters.RuntimeSerialization.RSManager.DeserializeData(keptData, null, loadedKept);
            VoxelBusters.RuntimeSerialization.RSManager.DeserializeData(takenData, null, loadedTaken);
            Assert.True(loadedKept.gameObject.activeSelf);
            Assert.False(loadedTaken.gameObject.activeSelf);
        }

        [Fact]
        public void Laser_beam_grows_to_full_length_with_its_damage_area_then_shrinks_away_when_turned_off()
        {
            GameObject go = Placed("Laser", Vector2.zero, new Vector2(1, 1));
            GameObject Child(string name, Transform parent, bool active = true)
            {
                var c = new GameObject(name);
                c.SetActive(active);
                c.transform.SetParent(parent, false);
                return c;
            }
            Transform laser = Child("Laser", Child("Sprite", go.transform).transform).transform;
            GameObject muzzle = Child("Muzzle", go.transform, false);
            Child("Start Particles", go.transform).AddComponent<ParticleSystem>();
            GameObject area = Child("Attack Area", go.transform, false);
            var sfx = Child("SFX", go.transform).AddComponent<AudioSource>();
            var beam = go.AddComponent<RayLaser>();
            beam.Overlay = Child("Overlay", go.transform, false);
            beam.startDealy = 0.1f;
            beam.overlayStartDealy = 0.2f;
            beam.laserOn = AudioClip.Create("On", 4410, 1, 44100, false);
            beam.laserIdle = AudioClip.Create("Idle", 4410, 1, 44100, false);
            beam.laserOff = AudioClip.Create("Off", 4410, 1, 44100, false);
            go.SetActive(true);

            Engine.Frames(3);
            Assert.False(muzzle.activeSelf);
            Engine.Frames(40);
            Assert.True(muzzle.activeSelf && area.activeSelf && beam.Overlay.activeSelf);
            Assert.True(laser.localScale.x >= 100);
            Assert.Equal(laser.localScale.x * 8 / 100, area.transform.localScale.x, 3);
            Assert.InRange(laser.localScale.y, 0.8f, 1.1f);
            Assert.Same(beam.laserIdle, sfx.clip);
            Assert.True(sfx.loop);

            beam.LaserOff();
            Assert.Same(beam.laserOff, sfx.clip);
            Engine.Frames(30);
            Assert.True(laser.localScale.y <= 0);
            Assert.False(area.activeSelf || beam.Overlay.activeSelf);
        }
    }
}
