/*
 * Exercises the shooter round. Scene builds an orthographic camera of size 5 with ProCamera2D and
 * its shake, the manager with its HUD and a hidden progress bar, and Chris's plane. Play then
 * brings the round through the tutorial and the countdown to play. One test follows a timed enemy
 * script to a win and the exit load. The other flies the plane to the camera edge and damages it
 * until it dies and the round is lost.
 */
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls.Arcade;
using CrossingSouls.Arcade.Planes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static Tests.Arcade.ArcadeKit;
using static Parts;
using static Tests.Start.StartTests;

namespace Tests.Arcade
{
    public class PlanesTests : EngineTest
    {
        // The shooter scene: main camera, HUD with "UI/ProgressBar", the manager, Chris's plane.
        internal static ArcadePlanesManager Scene(out ChrisArcadePlanesController plane, float health = 10f)
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>().orthographic = true;
            cam.GetComponent<Camera>().orthographicSize = 5f;
            cam.AddComponent<ProCamera2DShake>();
            cam.AddComponent<ProCamera2D>();

            var go = new GameObject("ArcadeManager");
            go.SetActive(false);
            var m = go.AddComponent<ArcadePlanesManager>();
            Hud(m);
            var bar = Child(GameObject.Find("UI").transform, "ProgressBar");
            // Created inactive, because the round test expects the bar to appear only once Space
            // is pressed at the tutorial.
            bar.SetActive(false);
            var slider = bar.AddComponent<Slider>();
            slider.maxValue = 100f;
            bar.AddComponent<ProgressBar>();
            go.SetActive(true);
            plane = Plane(health);
            return m;
        }

        static ChrisArcadePlanesController Plane(float health)
        {
            var go = new GameObject("Chris");
            go.SetActive(false);
            go.tag = "ArcadePlayer";
            // A minimal controller: the "Hit" trigger moves Flying to a 0.25 s Hit state that
            // exits back to Flying, so a hit lasts a quarter second of animation.
            var controller = new RuntimeAnimatorController();
            controller.AddState("Flying");
            controller.AddState("Hit", new AnimationClip { length = 0.25f });
            controller.AddTransition("Flying", "Hit", "Hit", true);
            controller.AddExitTransition("Hit", "Flying");
            go.AddComponent<Animator>().runtimeAnimatorController = controller;
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            Child(go.transform, "Sprite").AddComponent<SpriteRenderer>().sprite =
                Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32f);
            Child(go.transform, "Audio").AddComponent<AudioSource>();
            var smoke = Child(go.transform, "Smoke").AddComponent<ParticleSystem>();
            var area = Child(go.transform, "DamageArea");
            area.tag = "ArcadePlayer";
            // The damage area is a trigger collider on the DamageArea layer, tagged like the plane
            // itself.
            area.layer = LayerMask.NameToLayer("DamageArea");
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            var plane = go.AddComponent<ChrisArcadePlanesController>();
            // health, speed and blacksmoke are set by name. A speed of 20 lets the plane reach the
            // right edge within the 2 s the flight test holds D.
            Set(plane, "health", health);
            Set(plane, "speed", 20f);
            Set(plane, "blacksmoke", smoke);
            go.SetActive(true);
            return plane;
        }

        internal static void Play(ArcadePlanesManager m)
        {
            Engine.Frame();
            Press(KeyCode.Space);
            Seconds(3.1f);
            Assert.Equal(ArcadeManager.States.Playing, m.State);
        }

        [Fact]
        public void A_shooter_round_runs_the_timed_enemy_script_fills_the_progress_bar_and_a_survived_script_wins_and_leaves_for_the_canal()
        {
            Managers();
            var m = Scene(out var plane);
            var fired = new List<string>();
            var enemies = new GameObject("Enemies").AddComponent<EnemiesManager>();
            // Each event logs its name together with Time.time rounded to whole seconds.
            UnityEvent Ev(string n) { var e = new UnityEvent(); e.AddListener(() => fired.Add(n + "@" + Mathf.Round(Time.time))); return e; }
            enemies.shotInfo = new[]
            {
                new EnemiesManager.ShotInfo { time = 1f, enemyEvent = Ev("wave1") },
                new EnemiesManager.ShotInfo { time = 3f, enemyEvent = Ev("wave2") },
            };

            Engine.Frame();
            var bar = GameObject.Find("UI").transform.Find("ProgressBar").gameObject;
            Assert.False(bar.activeSelf);
            Press(KeyCode.Space);
            Assert.True(bar.activeSelf);
            Assert.Equal("Ready?", CountDown(m).text);
            Seconds(2.1f);
            Assert.Equal("Fly!", CountDown(m).text);
            Seconds(1f);
            Assert.Equal(ArcadeManager.States.Playing, m.State);
            float start = Time.time;

            // 1.5 s into play only the first event, due at 1 s, has fired, and the progress bar
            // has begun to fill.
            Seconds(1.5f);
            Assert.Single(fired);
            Assert.True(bar.GetComponent<Slider>().value >= 1f);
            // By 3.5 s both events have fired and the round has ended in a win with the bar
            // hidden.
            Seconds(2f);
            Assert.Equal(2, fired.Count);
            Assert.Equal(ArcadeManager.States.Won, m.State); // FinalStretch, then the plane's death turns it into a win
            Assert.False(bar.activeSelf);
            Assert.Equal(ChrisArcadePlanesController.States.Death, plane.State);
            Seconds(2.1f);
            // The expected load joins the canal scene, its PostArcade destination and the Playing
            // state.
            Assert.Equal("lv10_underground_canal_01|lv10_underground_canal_01_PostArcade|Playing", LoadOrder());
        }

        [Fact]
        public void The_plane_flies_on_the_stick_within_the_camera_and_takes_hits_only_while_flying_until_it_sinks_and_loses_the_round()
        {
            Managers();
            var m = Scene(out var plane, health: 10f);
            Play(m);

            Engine.SetKey(KeyCode.D, true);
            Seconds(2f);
            Engine.SetKey(KeyCode.D, false);
            var body = plane.GetComponent<Rigidbody2D>();
            // The expected right limit is the camera's half-width (size 5 times the aspect ratio)
            // less 0.5 and 1. For example, on a 16:9 screen: 5 × 1.778 − 1.5 ≈ 7.39.
            float xMax = 5f * Screen.width / Screen.height - 0.5f - 1f;
            // clamped each fixed step, then moved by the step's velocity
            Assert.InRange(body.position.x, xMax - 0.001f, xMax + body.velocity.x * Time.fixedDeltaTime + 0.001f);
            // Holding D leaves HorizontalSpeed at 1 in the animator.
            Assert.Equal(1f, plane.GetComponent<Animator>().GetFloat("HorizontalSpeed"));

            var animator = plane.GetComponent<Animator>();
            // The plane starts at 10 health. This hit of 4 leaves 6, and the second 4 arrives
            // while the Hit state plays, so it is dropped.
            plane.gameObject.SendMessage("TakeDamage", 4f);
            Assert.Equal(ChrisArcadePlanesController.States.Hit, plane.State);
            Assert.True(animator.GetBool("Hit"));
            Engine.Frame();
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Hit")); // the trigger's transition
            plane.gameObject.SendMessage("TakeDamage", 4f); // during the hit animation: ignored
            Assert.Equal(6f, Get<float>(plane, "health"));
            Seconds(0.3f); // the hit clip ends
            Assert.Equal(ChrisArcadePlanesController.States.Flying, plane.State);

            var smoke = Get<ParticleSystem>(plane, "blacksmoke");
            // A 3 hit leaves 3 health, and from this hit the black smoke plays on a loop.
            plane.gameObject.SendMessage("TakeDamage", 3f);
            Assert.True(smoke.isPlaying && smoke.main.loop);
            Seconds(0.3f); // this hit's clip ends too
            // A 5 hit with 3 health left kills the plane and ends the round. Health is expected to
            // read 0, not 3 − 5.
            plane.gameObject.SendMessage("TakeDamage", 5f);
            Assert.Equal(ChrisArcadePlanesController.States.Death, plane.State);
            Assert.Equal(ArcadeManager.States.GameOver, m.State);
            plane.gameObject.SendMessage("TakeDamage", 5f); // after death: ignored
            Assert.Equal(0f, Get<float>(plane, "health"));

            // About 3 s after death the game-over text shows. About 3 s after that the same scene
            // reloads in the Arcade state.
            Seconds(3.1f);
            Assert.True(GameOver(m).gameObject.activeSelf);
            Seconds(3f);
            Assert.Equal(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "||Arcade", LoadOrder());
            Seconds(12f);
            Assert.False(plane); // sunk and destroyed
        }
    }
}
