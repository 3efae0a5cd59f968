using CrossingSouls;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Menu
{
    /// <summary>The main menu's Exit, run as in the engine's editor (a built player kills its own process there).</summary>
    public class QuitTests : EngineTest
    {
        [Fact]
        public void ExitInTheEditorQuitsTheApplicationThroughItsQuitCleanup()
        {
            var menu = BootToMainMenu();
            Engine.IsEditor = true;
            PlayerPrefs.SetInt("SplashController", 1);
            try
            {
                EventSystem.current.SetSelectedGameObject(menu.panels.transform.Find("Menu/Exit").gameObject);
                Press(KeyCode.Return);
                Assert.True(Engine.QuitRequested);
                Assert.True(GameManager.ApplicationIsQuitting);
                Assert.False(PlayerPrefs.HasKey("SplashController"));
            }
            finally
            {
                // The flag is static: later tests start a game that is not quitting.
                typeof(GameManager).GetProperty("ApplicationIsQuitting").SetValue(null, false);
            }
        }
    }
}
