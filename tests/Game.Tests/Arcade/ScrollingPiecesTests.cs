/*
 * Checks the arcade's scrolling scenery, movers and HUD pieces against worked distances,
 * velocities and scales. Each piece is built inactive by Piece so that its speed and its create
 * and delete points are set before it wakes. Time is then advanced in steps, and results are
 * compared with speed times multiplier times elapsed time. A bike scene from RoundFlowTests
 * supplies the speedMultiplier that some pieces follow. The last test also uses a planes scene for
 * the speedometer and a fresh bike scene for the sun.
 */
using CrossingSouls.Arcade;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Arcade.ArcadeKit;
using static Tests.Start.StartTests;

namespace Tests.Arcade
{
    public class ScrollingPiecesTests : EngineTest
    {
        /// <summary>
        /// Places the piece at `at` and fills speed, createdAtPosition and deletedAtPosition. T can
        /// be any of the parallax components used below.
        /// </summary>
        static T Piece<T>(string name, Vector2 at, Vector2 speed, Vector2 created, Vector2 deleted) where T : MonoBehaviour
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            var p = go.AddComponent<T>();
            Set(p, "speed", speed);
            Set(p, "createdAtPosition", created);
            Set(p, "deletedAtPosition", deleted);
            go.SetActive(true);
            return p;
        }

        [Fact]
        public void Backgrounds_scroll_wrap_from_their_delete_to_their_create_point_follow_the_speed_multiplier_and_canyons_drop_out()
        {
            Managers();
            var m = RoundFlowTests.BikeScene();
            // A multiplier of 2 is ignored by Hills (ParallaxLoop) but doubles the Road and Canyon
            // speeds, as the expected positions show.
            m.speedMultiplier = 2f;
            var loop = Piece<ParallaxLoop>("Hills", new Vector2(0f, 0f), new Vector2(-4f, 0f), new Vector2(10f, 0f), new Vector2(-1f, 0f));
            var races = Piece<ParallaxLoopRaces>("Road", new Vector2(0f, 5f), new Vector2(0f, -1f), new Vector2(0f, 5f), new Vector2(0f, 0f));
            var canyon = Piece<ParallaxSubcanyon>("Canyon", new Vector2(0f, 1f), new Vector2(0f, -1f), Vector2.zero, new Vector2(0f, 0f));
            var tracks = Piece<ParallaxFinalTracks>("Tracks", Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);

            Seconds(0.2f);
            // Hills move at -4 u/s, so after 0.2 s x is -0.8.
            Assert.InRange(loop.transform.position.x, -0.9f, -0.7f); // 4 u/s, no multiplier
            Assert.InRange(races.transform.position.y, 4.5f, 4.7f); // 1 u/s × 2
            Assert.Equal(-1f, tracks.speed.y); // copies the road's vertical speed
            // By 0.3 s Hills would be at -1.2, past their delete point at x -1, so they jump back
            // to their create point at x 10.
            Seconds(0.1f);
            Assert.True(loop.transform.position.x > 9f); // wrapped to its create point
            // The canyon starts at y 1 and falls 2 u/s; at 0.7 s it is near -0.4, below its delete
            // y of 0, and is destroyed rather than wrapped.
            Seconds(0.4f);
            Assert.False(canyon); // dropped below its limit
            // Staph cuts the road's vertical speed from -1 to -0.8. The road keeps scrolling and
            // wraps from its delete y 0 back to its create y 5.
            races.Staph();
            Assert.Equal(-0.8f, races.speed.y, 3);
            Seconds(2.5f);
            Assert.True(races.transform.position.y > 4f); // wrapped back to 5
        }

        [Fact]
        public void Movers_keep_their_velocity_or_follow_the_multiplier_and_the_laser_and_camera_layers_move_on_their_own()
        {
            Managers();
            var m = RoundFlowTests.BikeScene();
            var mover = new GameObject("Bullet");
            mover.SetActive(false);
            mover.AddComponent<Rigidbody2D>().gravityScale = 0f;
            Set(mover.AddComponent<Mover>(), "speed", 3f);
            mover.SetActive(true);
            var racer = new GameObject("Truck");
            racer.SetActive(false);
            racer.AddComponent<Rigidbody2D>().gravityScale = 0f;
            Set(racer.AddComponent<MoverArcadeRaces>(), "speed", new Vector2(0f, -2f));
            racer.SetActive(true);
            var sign = new GameObject("Sign").AddComponent<MoveTransform>();
            sign.direction = Vector2.left;
            sign.speed = 2f;
            var laser = new GameObject("Laser").AddComponent<ScaleOverTime>();
            laser.maxScale = 10f;
            laser.scaleSpeed = 4f;
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            var layerGo = new GameObject("Far");
            Set(layerGo.AddComponent<ParallaxFromCamera>(), "parallaxScale", 0.5f);

            // After two frames, Mover has turned its scalar speed 3 into velocity (3, 0), and
            // MoverArcadeRaces uses its vector speed (0, -2) as is.
            Engine.Frames(2);
            Assert.Equal(new Vector2(3f, 0f), mover.GetComponent<Rigidbody2D>().velocity);
            Assert.Equal(new Vector2(0f, -2f), racer.GetComponent<Rigidbody2D>().velocity);
            // Tripling the multiplier makes the racer's velocity (0, -6). The sign moves 2 u/s
            // left regardless, reaching about -2 after one second. The layer with parallax scale
            // 0.5 follows the camera's move to x 2.
            m.speedMultiplier = 3f;
            cam.transform.position = new Vector3(2f, 0f, 0f);
            Seconds(1f);
            Assert.Equal(new Vector2(0f, -6f), racer.GetComponent<Rigidbody2D>().velocity);
            Assert.InRange(sign.transform.position.x, -2.1f, -1.9f);
            // The laser's scale grows by scaleSpeed each frame, from 1 to 5, 9 and then 13, and
            // stops once it passes maxScale 10.
            Assert.Equal(13f, laser.transform.localScale.x); // 1, then 4 more a frame until past 10
            Assert.True(layerGo.transform.position.x > 0f); // drifted after the camera
        }

        [Fact]
        public void The_arcade_hud_shows_the_speed_with_jitter_winds_it_down_at_game_over_and_the_sun_sets_over_the_level()
        {
            Managers();
            var m = PlanesTests.Scene(out var plane);
            var meterGo = new GameObject("Speedometer");
            meterGo.SetActive(false);
            var meter = meterGo.AddComponent<Slider>();
            meter.maxValue = 5f;
            meterGo.AddComponent<Speedometer>();
            PlanesTests.Play(m);
            meterGo.SetActive(true);
            Engine.Frame();
            // During play the slider, with max 5, shows about 1 plus a small jitter that stays
            // under 1.05.
            Assert.InRange(meter.value, 1f, 1.05f);

            // At game over the meter winds down: partway at 0.3 s, and under 0.05 by 3.3 s.
            m.State = ArcadeManager.States.GameOver;
            Seconds(0.3f);
            Assert.InRange(meter.value, 0.01f, 0.99f);
            Seconds(3f);
            Assert.True(meter.value < 0.05f);

            Engine.Reset();
            Managers();
            var bikes = RoundFlowTests.BikeScene();
            // With a four-second level, the sun stays at y 0 through the tutorial. After Space,
            // 3.1 s of countdown plus 4.1 s of level bring it to its end y of -3.
            bikes.levelSecondsLength = 4f;
            var sun = new GameObject("Sun");
            Set(sun.AddComponent<ParallaxSun>(), "endYPosition", -3f);
            Engine.Frame();
            Seconds(2f);
            Assert.Equal(0f, sun.transform.localPosition.y); // waits for play
            Press(KeyCode.Space);
            Seconds(3.1f + 4.1f);
            Assert.Equal(-3f, sun.transform.localPosition.y, 3);
        }
    }
}
