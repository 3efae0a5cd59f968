using CrossingSouls;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class BossTests : EngineTest
    {
        [Fact]
        public void Chase_run_moves_right_catching_up_follows_the_hero_level_and_lets_go_when_disabled()
        {
            GameState(GameManager.States.Playing);
            new GameObject("Camera").AddComponent<ProCamera2DShake>();
            var boss = new GameObject("Osis");
            boss.tag = "Boss";
            var hero = WorldKit.Hero(Vector2.zero);
            GameObject go = Placed("OsisRun", new Vector2(-30, 0), new Vector2(1, 1));
            var run = go.AddComponent<OsisController>();
            Set(run, "speed", 5f);
            go.SetActive(true);
            Engine.Frame();

            Engine.Frames(10);
            Assert.True(go.transform.position.x > -30 + 10 * 5f / 60f);
            Assert.True((float)Get(run, "_speed") > 5f);

            hero.PlayerWorldPosition.CurrentLevel = 2;
            Assert.Equal(2, go.GetComponent<ObjectWorldPosition>().CurrentLevel);

            run.Stop();
            Assert.False(boss.activeSelf);
            go.SetActive(false);
            hero.PlayerWorldPosition.CurrentLevel = 1;
            Assert.Equal(2, go.GetComponent<ObjectWorldPosition>().CurrentLevel);
        }
    }
}
