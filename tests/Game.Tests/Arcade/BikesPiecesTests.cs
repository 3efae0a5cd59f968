/*
 * Tests the separate pieces of the bike round: obstacles reacting to the rider and the enemy, the
 * boss and police behaviours over a timed level, and the lane warning handler. Playing brings a
 * bike round through the tutorial and countdown to play. Rider and Obstacle build minimal physics
 * objects, and Touch moves a rider onto an obstacle and then away, so each call is one separate
 * contact. MessageLog sits on the player rider and records, in order, the messages the obstacles
 * send it.
 */
using System.Collections.Generic;
using CrossingSouls.Arcade;
using CrossingSouls.Arcade.Bikes;
using UnityEngine;
using Xunit;
using static Tests.Arcade.ArcadeKit;
using static Parts;
using static Tests.Start.StartTests;

namespace Tests.Arcade
{
    /// <summary>Stands for the receivers src does not hold (bike rider; the race car's obstacle messages): records the messages it gets.</summary>
    public class MessageLog : MonoBehaviour
    {
        /// <summary>
        /// Entries are appended in the order they arrive, so tests compare whole sequences, and
        /// repeats would show up.
        /// </summary>
        public readonly List<string> Got = new List<string>();
        void Oil() { Got.Add("Oil"); }
        void Jump() { Got.Add("Jump"); }
        void Boost() { Got.Add("Boost"); }
        /// <summary>
        /// The amount is kept in the entry, so a damage of 1 is logged as "TakeDamage 1".
        /// </summary>
        void TakeDamage(float damage) { Got.Add("TakeDamage " + damage); }
        void Deccel() { Got.Add("Deccel"); }
        void Deccel2() { Got.Add("Deccel2"); }
    }

    public class BikesPiecesTests : EngineTest
    {
        /// <summary>
        /// Builds a bike round with a 2 s game-over time and the given level length. It presses
        /// Space at the tutorial and waits 3.1 s, past the countdown, and asserts the round is
        /// Playing before returning it.
        /// </summary>
        static ArcadeBikesManager Playing(float levelSeconds = 10f)
        {
            Managers();
            var m = RoundFlowTests.BikeScene(gameOverSeconds: 2f);
            m.levelSecondsLength = levelSeconds;
            Engine.Frame();
            Press(KeyCode.Space);
            Seconds(3.1f);
            Assert.Equal(ArcadeManager.States.Playing, m.State);
            return m;
        }

        /// <summary>
        /// Zero gravity keeps the rider exactly where the test puts it. The 0.5 by 0.5 box is the
        /// collider that the obstacle triggers overlap.
        /// </summary>
        static GameObject Rider(string name, string tag, Vector2 at)
        {
            var go = new GameObject(name);
            go.tag = tag;
            go.transform.position = at;
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            return go;
        }

        static T Obstacle<T>(Vector2 at) where T : ArcadeObstacle
        {
            var go = new GameObject(typeof(T).Name);
            // Returned inactive so the caller can fill fields, such as a barrel's fire animator,
            // before the obstacle's enable logic runs. Callers activate it themselves.
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<Animator>();
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var o = go.AddComponent<T>();
            return o;
        }

        /// <summary>
        /// Two frames on the obstacle give physics a step to report the overlap. The move to (-20,
        /// -20), away from every obstacle these tests place, plus two more frames ends the contact,
        /// so calling Touch again counts as a new touch.
        /// </summary>
        static void Touch(GameObject rider, Component obstacle)
        {
            rider.transform.position = obstacle.transform.position;
            Engine.Frames(2);
            rider.transform.position = new Vector3(-20f, -20f, 0f);
            Engine.Frames(2);
        }

        [Fact]
        public void Obstacles_react_to_the_rider_and_the_enemy_once_while_armed_and_a_barrel_rearms_when_enabled()
        {
            var m = Playing();
            var player = Rider("Player", "ArcadePlayer", new Vector2(-20f, -20f));
            var log = player.AddComponent<MessageLog>();
            var enemy = Rider("Bronson", "Enemy", new Vector2(-30f, -30f));

            var cone = Obstacle<ArcadeCone>(new Vector2(0f, 0f));
            cone.gameObject.SetActive(true);
            Touch(player, cone);
            // One touch disarms the cone and sets its Hit flag.
            Assert.Equal(ArcadeObstacle.ArcadeObstacleStatus.Disabled, cone.Status);
            Assert.True(cone.GetComponent<Animator>().GetBool("Hit"));
            Assert.True(cone.GetComponent<Rigidbody2D>().velocity.x > 0f); // knocked right
            Seconds(0.5f);
            Assert.Equal(-4f, cone.GetComponent<Rigidbody2D>().velocity.x, 3); // then drifts left with the road

            var oil = Obstacle<ArcadeOil>(new Vector2(5f, 0f));
            oil.gameObject.SetActive(true);
            Touch(player, oil);
            // The second touch of the same oil adds nothing, so the log holds a single "Oil" for
            // two touches.
            Touch(player, oil);
            var slope = Obstacle<ArcadeSlope>(new Vector2(10f, 0f));
            slope.gameObject.SetActive(true);
            // The first player touch on the armed slope logs "Jump". Once the enemy has touched
            // the slope, the next player touch logs nothing.
            Touch(player, slope);
            Touch(enemy, slope); // the enemy breaks the ramp
            Touch(player, slope);
            var ground = Obstacle<ArcadeSlopeGround>(new Vector2(15f, 0f));
            ground.gameObject.SetActive(true);
            Touch(player, ground);
            // One Oil from two oil touches, one Jump from the first slope touch only, and Boost
            // from the ground slope.
            Assert.Equal(new[] { "Oil", "Jump", "Boost" }, log.Got);
            Assert.True(slope.GetComponent<Animator>().GetBool("Hit"));

            var barrel = Obstacle<ArcadeBarrelYellow>(new Vector2(20f, 0f));
            barrel.fire = Child(barrel.transform, "Fire").AddComponent<Animator>();
            barrel.gameObject.SetActive(true);
            // Enabling the barrel sets its fire's Restart flag before anything touches it.
            Assert.True(barrel.fire.GetBool("Restart"));
            Touch(enemy, barrel);
            Assert.Equal(ArcadeObstacle.ArcadeObstacleStatus.Disabled, barrel.Status);
            Assert.True(barrel.GetComponent<Animator>().GetBool("Hit"));
            Assert.True(barrel.fire.GetBool("Hit"));
            barrel.gameObject.SetActive(false); // back to the pool, then out again
            barrel.gameObject.SetActive(true);
            // Re-enabling moves the status from Disabled back to Default, so a pooled barrel can
            // be hit again.
            Assert.Equal(ArcadeObstacle.ArcadeObstacleStatus.Default, barrel.Status);
        }

        [Fact]
        public void The_boss_rides_to_the_end_over_the_level_the_police_follows_the_player_is_wrecked_and_called_back()
        {
            var m = Playing(levelSeconds: 10f);
            // The player rider sits at y 2. The police's ActualCenter child, half a unit below the
            // police root, is the point expected to end up near that height.
            var player = Rider("Player", "ArcadePlayer", new Vector2(-3f, 2f));

            var policeGo = new GameObject("Police");
            policeGo.SetActive(false);
            policeGo.transform.position = new Vector3(-6f, 0f, 0f);
            Child(policeGo.transform, "ActualCenter").transform.localPosition = new Vector3(0f, -0.5f, 0f);
            Child(policeGo.transform, "Dust").AddComponent<ParticleSystem>();
            policeGo.AddComponent<Animator>();
            policeGo.AddComponent<Rigidbody2D>().gravityScale = 0f;
            var police = policeGo.AddComponent<ArcadePoliceBehaviour>();
            // (-6, 0) is also the x the police is expected to return to when it is called back.
            Set(police, "startingPosition", new Vector2(-6f, 0f));
            policeGo.SetActive(true);

            var bossGo = new GameObject("Bronson");
            bossGo.SetActive(false);
            bossGo.transform.position = new Vector3(4f, 0f, 0f);
            Child(bossGo.transform, "Dust").AddComponent<ParticleSystem>().Play();
            var bossAnimator = bossGo.AddComponent<Animator>();
            var boss = bossGo.AddComponent<ArcadeBronsonBehaviour>();
            Set(boss, "endPosition", new Vector2(14f, 0f));
            Set(boss, "policeReinforcement", police);
            bossGo.SetActive(true);

            // After 1.2 s the police centre is within 0.1 of the player's y, and the boss has left
            // its start at x 4 without yet reaching its end at x 14.
            Seconds(1.2f);
            Assert.InRange(police.transform.Find("ActualCenter").position.y, 1.9f, 2.1f);
            Assert.InRange(boss.transform.position.x, 4.01f, 13.9f);
            // Raising the round's speed multiplier to 2 shows up as the boss animator's speed
            // after one frame.
            m.speedMultiplier = 2f;
            Engine.Frame();
            Assert.Equal(2f, bossAnimator.speed);

            boss.PlayerHit();
            Assert.True(bossAnimator.GetBool("Happy"));
            // Destroy plays the police's Destroy animation and gives it a leftward velocity of 8.
            // After 1.1 s it is expected to sit at (-5, 0).
            police.Destroy();
            Assert.True(police.GetComponent<Animator>().GetBool("Destroy"));
            Assert.Equal(-8f, police.GetComponent<Rigidbody2D>().velocity.x);
            Seconds(1.1f); // half the game-over length
            Assert.Equal(new Vector3(-5f, 0f, 0f), police.transform.position);
            // PoliceDamaged makes the boss angry. About 2 s later it calls for reinforcement, and
            // about 2 s after that the police is back at its starting x of -6.
            boss.PoliceDamaged();
            Assert.True(bossAnimator.GetBool("Angry"));
            Seconds(2.1f);
            Assert.True(bossAnimator.GetBool("CallReinforcement"));
            Seconds(2.1f);
            Assert.Equal(-6f, police.transform.position.x, 2); // back in the scene
            Seconds(1.2f);
            Assert.InRange(police.transform.Find("ActualCenter").position.y, 1.9f, 2.1f); // and following again

            // Ten more seconds, the level length passed to Playing, bring the boss to its end x of
            // 14.
            Seconds(10f);
            Assert.Equal(14f, boss.transform.position.x, 2);
            // Setting the round to GameOver by hand stops the boss animator: its speed reads 0
            // within 3.5 s.
            m.State = ArcadeManager.States.GameOver;
            Seconds(3.5f);
            Assert.Equal(0f, bossAnimator.speed);
        }

        [Fact]
        public void Lane_warnings_pick_the_trigger_from_the_filled_lanes_lead_time_early_one_at_a_time()
        {
            var go = new GameObject("Alert");
            var animator = go.AddComponent<Animator>();
            var alert = go.AddComponent<AlertHandler>();
            // Row builds an ObstacleInfo from the lane types, the time and the surprise flag. The
            // fourth argument is false in every row here.
            ObstacleInfo Row(float at, bool surprise, params ObstacleType[] t) { return new ObstacleInfo(t, at, surprise, false); }
            var N = ObstacleType.None;

            // The obstacle is at 10 with a 2 s lead, so a check at 7.9 is still outside the
            // window. The one at 8.1 is inside it and sets "down" for a slope in the first lane
            // only.
            alert.CheckObstaclev2(7.9f, 2f, Row(10f, false, ObstacleType.Slope, N, N));
            Assert.False(animator.GetBool("down")); // not yet inside the lead time
            alert.CheckObstaclev2(8.1f, 2f, Row(10f, false, ObstacleType.Slope, N, N));
            Assert.True(animator.GetBool("down"));
            alert.CheckObstaclev2(8.2f, 2f, Row(10f, true, N, N, N));
            Assert.False(animator.GetBool("unknow")); // one warning at a time
            // About 2 s later the warning clears to "default", leaving the handler free for the
            // next warning.
            Seconds(2.1f);
            Assert.True(animator.GetBool("default"));

            // A surprise row with every lane empty warns "unknow".
            alert.CheckObstaclev2(20f, 2f, Row(20f, true, N, N, N));
            Assert.True(animator.GetBool("unknow"));
            Seconds(2.1f);
            // A slope in the middle lane alone gives "updown". Slopes in all three lanes give
            // "up".
            alert.CheckObstaclev2(30f, 2f, Row(30f, false, N, ObstacleType.Slope, N));
            Assert.True(animator.GetBool("updown"));
            Seconds(2.1f);
            alert.CheckObstaclev2(40f, 2f, Row(40f, false, ObstacleType.Slope, ObstacleType.Slope, ObstacleType.Slope));
            Assert.True(animator.GetBool("up"));
            Seconds(2.1f);
            // Cleared by hand so that the next assertion shows only whether this row sets it.
            animator.ResetTrigger("up");
            alert.CheckObstaclev2(50f, 2f, Row(50f, false, ObstacleType.SlopeGround, N, ObstacleType.Slope));
            Assert.False(animator.GetBool("up")); // rows led by a ground slope never warn
        }
    }
}
