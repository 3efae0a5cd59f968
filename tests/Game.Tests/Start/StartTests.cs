using System;
using CrossingSouls;
using CrossingSouls.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Start
{
    /// <summary>The start: the host's prefabs and scenes, booted and run the way the host runs them.</summary>
    public class StartTests : EngineTest
    {
        // Runs frames until the condition holds (at most the given seconds of game time).
        internal static bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            for (int i = 0; i < seconds * 60 && !condition(); i++) Engine.Frame();
            return condition();
        }

        // Where the active hero stands (its shadow).
        internal static Vector2 HeroAt() { return PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowTransform.position; }

        // Presses and releases a key over two frames.
        internal static void Press(KeyCode key)
        {
            Engine.SetKey(key, true);
            Engine.Frame();
            Engine.SetKey(key, false);
            Engine.Frame();
        }

        // Waits until the main menu takes input.
        internal static MainMenuController MainMenu()
        {
            Assert.True(RunUntil(() => GameManager.IsAwake && GameManager.State == GameManager.States.MainMenu));
            var menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
            Assert.True(RunUntil(() => menu.allowInteraction, 5f));
            return menu;
        }

        // Boots to the main menu; `assets` first changes the host's prefabs and scenes as a test's case needs.
        internal static MainMenuController BootToMainMenu(Action assets = null)
        {
            Boot.Prepare();
            if (assets != null) assets();
            Boot.Start();
            return MainMenu();
        }

        [Fact]
        public void BootPlaysTheSplashAndReachesTheMainMenu()
        {
            Boot.Prepare();
            Boot.Start();
            Engine.Frame();
            Assert.Equal(GameManager.States.Initializing, GameManager.State);
            Assert.Equal(Boot.BootScene, SceneManager.GetActiveScene().name);
            Engine.Frame();
            Assert.NotNull(GameManager.Instance.GetComponentInChildren<MovieScreen>()); // the splash is playing

            Assert.True(RunUntil(() => GameManager.State == GameManager.States.MainMenu));
            Assert.Equal(Boot.MainMenuScene, SceneManager.GetActiveScene().name);
            Assert.Null(GameManager.Instance.GetComponentInChildren<MovieScreen>());
            var menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
            Assert.True(RunUntil(() => menu.allowInteraction, 5f));
            // No save yet: Continue is off and the first selectable button is New Game.
            Assert.Equal("New Game", EventSystem.current.currentSelectedGameObject.name);
        }

        // From the main menu: submits New Game, reads Charlie's loading-screen line, and runs until the game plays.
        internal static void NewGameToPlaying()
        {
            Press(KeyCode.Return); // submits New Game; Charlie's loading line comes up
            Assert.True(RunUntil(() => PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive, 10f));
            Engine.Frames(120);
            Press(KeyCode.Space); // the line is read: the level's load goes on
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing));
        }

        internal static void NewGame()
        {
            BootToMainMenu();
            NewGameToPlaying();
        }

        [Fact]
        public void NewGameLoadsTheFirstLevelAndPlaysWithTheHeroThere()
        {
            NewGame();

            Assert.Equal(Boot.FirstLevel, SceneManager.GetActiveScene().name);
            var hero = PlayerManager.Instance.ActiveCharacter;
            Assert.Equal(CharacterNames.Chris, hero.CharacterName);
            Assert.True(hero.gameObject.activeInHierarchy);
            Vector3 start = GameObject.Find("StartingPoint").transform.position;
            Assert.True(Vector2.Distance(start, hero.Parent.transform.position) < 0.01f);

            Engine.SetKey(KeyCode.D, true);
            Engine.Frames(30);
            Engine.SetKey(KeyCode.D, false);
            Assert.True(hero.Parent.PlayerWorldPosition.ShadowTransform.position.x > start.x + 1f);
        }
    }
}
