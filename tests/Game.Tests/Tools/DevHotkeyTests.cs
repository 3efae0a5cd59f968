/*
 * Checks the killPlayer dev component in a new game. K takes 5 health from the active hero. F
 * drops the time scale below 0.001, and it returns to 1 within one second of frames.
 */
using CrossingSouls.Player;
using Tests.Start;
using UnityEngine;
using Xunit;

namespace Tests.Tools
{
    public class DevHotkeyTests : EngineTest
    {
        [Fact]
        public void KHurtsTheActiveHeroAndFFreezesTheGameForAMoment()
        {
            StartTests.NewGame();
            new GameObject("Dev").AddComponent<killPlayer>();
            Engine.Frame();
            CharacterHealth health = PlayerManager.Instance.ActiveCharacter.CharacterHealth;
            float before = health.CurrentHealth;

            StartTests.Press(KeyCode.K);
            Assert.Equal(before - 5f, health.CurrentHealth);

            StartTests.Press(KeyCode.F);
            Assert.True(Time.timeScale < 0.001f);
            Assert.True(StartTests.RunUntil(() => Time.timeScale == 1f, 1f));
        }
    }
}
