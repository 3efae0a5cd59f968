using System;
using CrossingSouls;
using UnityEngine;
using Xunit;

namespace Tests.Menu
{
    /// <summary>Small helpers of the menu tests: boot the host's game and run frames until something holds.</summary>
    static class MenuKit
    {
        public static bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            for (int i = 0; i < seconds * 60 && !condition(); i++) Engine.Frame();
            return condition();
        }

        public static void Press(KeyCode key)
        {
            Engine.SetKey(key, true);
            Engine.Frame();
            Engine.SetKey(key, false);
            Engine.Frame();
        }

        // Boots to the main menu and waits until it takes input.
        public static MainMenuController BootToMainMenu(Action mainMenuScene = null)
        {
            Boot.Prepare();
            if (mainMenuScene != null) Engine.SceneBuilders[Boot.MainMenuScene] = mainMenuScene;
            Boot.Start();
            Assert.True(RunUntil(() => GameManager.IsAwake && GameManager.State == GameManager.States.MainMenu));
            var menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
            Assert.True(RunUntil(() => menu.allowInteraction, 5f));
            return menu;
        }

        // From the main menu: New Game, Charlie's loading line read, the first level playing.
        public static void NewGameToPlaying()
        {
            Press(KeyCode.Return);
            Assert.True(RunUntil(() => PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive, 10f));
            Engine.Frames(120);
            Press(KeyCode.Space);
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing));
        }
    }
}
