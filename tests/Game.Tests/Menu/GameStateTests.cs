/*
 * Drives the GameManager singleton through boot, new game, state changes, hit-stop, quit and the
 * demo counter, using the StartTests helpers. Each test checks what these steps leave behind:
 * broadcast states, subsystem properties, live input profiles, the time scale, PlayerPrefs and the
 * HUD. Key input follows a fixed pattern: set the key, run one frame so the profiles read it, then
 * release it. Handlers attached to static events, and the static quitting flag, are detached or
 * reset in finally blocks so later tests in the same process don't inherit them.
 */
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.GUI;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Menu
{
    /// <summary>GameManager: the singleton, its states and what each one attaches, hit-stop and quit.</summary>
    public class GameStateTests : EngineTest
    {
        [Fact]
        public void BootMakesTheSingletonInitialisesSubsystemsAndBroadcastsEachState()
        {
            var seen = new List<GameManager.States>();
            System.Action<GameManager.States> record = s => seen.Add(s);
            // The handler records every state the manager broadcasts, in order. It is detached in
            // the finally block even if boot throws.
            GameManager.OnStateChanged += record;
            try
            {
                BootToMainMenu();
            }
            finally { GameManager.OnStateChanged -= record; }

            // The comparison is exact, so any extra, repeated or reordered state during boot fails
            // it.
            Assert.Equal(new[] { GameManager.States.Initializing, GameManager.States.Loading, GameManager.States.MainMenu }, seen);
            var gm = GameManager.Instance;
            Assert.Equal("GameManager", gm.name);
            Assert.Equal("Singletons", gm.transform.parent.name);
            Assert.NotNull(GameManager.SettingsController);
            Assert.NotNull(GameManager.InputDeviceController);
            Assert.NotNull(GameManager.RealmManager);
            Assert.NotNull(GameManager.SceneController);
            Assert.NotNull(GameManager.QuestTrackerController);
            Assert.NotNull(GameManager.SerializedManager);
            // Assert.Same checks that the property returns the very input module found under the
            // manager, not just some module.
            Assert.Same(gm.GetComponentInChildren<InControl.InControlInputModule>(), GameManager.IncontrolInputModule);

            // The main menu's profile is the live one: Down arrow moves the menu's Down action.
            Engine.SetKey(KeyCode.DownArrow, true);
            // One frame is needed for the profile to read the key state set above.
            Engine.Frame();
            Assert.True(GameManager.InputDeviceController.MenuInputProfile.Down.IsPressed);
            Engine.SetKey(KeyCode.DownArrow, false);
        }

        [Fact]
        public void PlayingConfiguresTheGameAndBackToMainMenuResetsIt()
        {
            BootToMainMenu();
            NewGameToPlaying();
            Assert.True(CrossingSouls.HUD.HUDController.PlayersHUD.gameObject.activeSelf);
            // The player manager is captured before leaving play, so its destruction can be
            // observed afterwards.
            var player = PlayerManager.Instance;
            Engine.SetKey(KeyCode.E, true);
            Engine.Frame();
            Assert.True(GameManager.InputDeviceController.PlayerInputProfile.Interact.IsPressed);
            Engine.SetKey(KeyCode.E, false);

            GameManager.ChangeState(GameManager.States.MainMenu);
            Engine.Frame();
            Assert.False(CrossingSouls.HUD.HUDController.PlayersHUD.gameObject.activeSelf);
            // Checked with == rather than Assert.Null because the Unity equality operator reports
            // a destroyed object as null while the reference itself is kept.
            Assert.True(player == null); // the party is destroyed
            // The player's profile is gone; the menu's is live again.
            Engine.SetKey(KeyCode.E, true);
            Engine.SetKey(KeyCode.UpArrow, true);
            Engine.Frame();
            // E and Up are both held. Only the menu profile reacts, which shows the player profile
            // is no longer attached.
            Assert.False(GameManager.InputDeviceController.PlayerInputProfile.Interact.IsPressed);
            Assert.True(GameManager.InputDeviceController.MenuInputProfile.Up.IsPressed);
        }

        [Fact]
        public void FreezeGameStopsTimeForItsTemplateThenRestoresItUnlessPaused()
        {
            BootToMainMenu();
            bool done = false;
            // Zero delay starts the freeze at once, and the callback runs when the freeze ends.
            GameManager.FreezeGame(GameManager.FreezeTemplates.Low, 0, () => done = true);
            Assert.Equal(.0001f, Time.timeScale);
            Engine.Frames(3);
            Assert.Equal(.0001f, Time.timeScale); // 0.05 s of the 0.1 s
            Engine.Frames(5);
            // After eight frames in all, the time scale is back to 1 and the callback has set
            // done.
            Assert.Equal(1f, Time.timeScale);
            Assert.True(done);

            // With a delay (game time) first; the pause menu opened meanwhile keeps the game stopped.
            GameManager.FreezeGame(GameManager.FreezeTemplates.VeryLow, 0.1f);
            Engine.Frames(2);
            // Two frames in, the 0.1 s delay has not run out, so time is still at normal speed.
            Assert.Equal(1f, Time.timeScale);
            Assert.True(RunUntil(() => Time.timeScale == .0001f, 0.1f));
            // Entering the in-game menu while frozen means the end of the freeze doesn't restore
            // the scale. After ten more frames it is still not 1.
            GameManager.ChangeState(GameManager.States.IngameMenu);
            Engine.Frames(10);
            Assert.NotEqual(1f, Time.timeScale);
        }

        [Fact]
        public void QuitMarksTheGameQuittingAndDropsTheScreenPrefs()
        {
            BootToMainMenu();
            PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", 1);
            PlayerPrefs.SetInt("SplashController", 1);
            // Three keys are set so the test can show that quitting deletes only the first two and
            // leaves UnitySelectMonitor alone.
            PlayerPrefs.SetInt("UnitySelectMonitor", 1);
            try
            {
                Application.Quit();
                Assert.True(GameManager.ApplicationIsQuitting);
                Assert.False(PlayerPrefs.HasKey("Screenmanager Is Fullscreen mode"));
                Assert.False(PlayerPrefs.HasKey("SplashController"));
                Assert.True(PlayerPrefs.HasKey("UnitySelectMonitor"));
            }
            finally
            {
                // The flag is static: later tests start a game that is not quitting.
                typeof(GameManager).GetProperty("ApplicationIsQuitting").SetValue(null, false);
            }
        }

        [Fact]
        public void DemoTimerRunsFromPlayingAndSendsBackToTheMainMenu()
        {
            Boot.Prepare();
            var go = new GameObject("PAX");
            // Both the counter and its text object survive the scene loads from boot to menu to
            // the first level. Otherwise they would be gone before the timer could be checked.
            UnityEngine.Object.DontDestroyOnLoad(go);
            // The counter is added while the object is inactive, so textCounter is assigned before
            // the component is enabled.
            go.SetActive(false);
            var pax = go.AddComponent<PAXCounter>();
            pax.textCounter = new GameObject("Text").AddComponent<UnityEngine.UI.Text>();
            UnityEngine.Object.DontDestroyOnLoad(pax.textCounter.gameObject);
            go.SetActive(true);
            BootToMainMenu();
            Assert.False(pax.isStarted);
            NewGameToPlaying();
            Assert.True(pax.isStarted);
            // When play starts, the counter is running but its text stays hidden.
            Assert.False(pax.textCounter.enabled);

            Engine.Frames(905, 1f); // unscaled seconds
            Assert.True(pax.textCounter.enabled);
            Assert.StartsWith("Demo ends in 04:", pax.textCounter.text);
            // After the countdown runs out, the counter sends the game back to the main menu
            // scene. This waits up to 400 more seconds for that and then expects the counter
            // stopped.
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.MainMenu
                                       && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Boot.MainMenuScene, 400f));
            Assert.False(pax.isStarted);
        }
    }
}
