using CrossingSouls;
using CrossingSouls.GUI;
using CrossingSouls.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Save
{
    /// <summary>An autosave point, then death: the game-over menu's Continue loads the autosave and play goes on (booted game).</summary>
    public class GameOverTests : EngineTest
    {
        [Fact]
        public void Continue_after_death_starts_again_at_the_autosave_point()
        {
            // The autosave trigger stands at x = 9, the point the hero is expected to return to
            // after dying.
            Vector3 point = new Vector3(9f, 6.4f, 0f);
            // The checkpoint is built inactive, so its unique ID and its 1-wide, 4-tall trigger
            // are set before it starts.
            SaveKit.Boot(() =>
            {
                var go = new GameObject("AutoCheckPoint");
                go.SetActive(false);
                go.transform.position = point;
                var cp = go.AddComponent<AutoCheckPoint>();
                SaveKit.Set(cp, "_uniqueID", "lv01-Auto");
                go.GetComponent<BoxCollider2D>().size = new Vector2(1f, 4f);
                go.GetComponent<BoxCollider2D>().isTrigger = true;
                go.SetActive(true);
            });
            NewGameToPlaying();

            Engine.SetKey(KeyCode.D, true);
            // D stays held until the autosave exists (at most 3 s), then for 60 more frames, so
            // the hero dies more than 0.5 units past the point.
            Assert.True(RunUntil(() => GameManager.SerializedManager.ExistAutoSave(), 3f));
            Engine.Frames(60);
            Engine.SetKey(KeyCode.D, false);
            Vector2 away = HeroAt();
            Assert.True(away.x > point.x + 0.5f);

            // Setting health to zero is enough to bring up the game-over menu, within 10 s, with a
            // button selected.
            PlayerManager.Instance.ActiveCharacter.CharacterHealth.SetCurrentHealth(0f);
            var gom = GUIController.GameOverMenu;
            Assert.True(RunUntil(() => gom.gameOverMenu.activeSelf && EventSystem.current.currentSelectedGameObject != null, 10f));
            Assert.Equal(GameManager.States.GameOver, GameManager.State);
            // The first child of the game-over menu is expected to be the Continue button, and it
            // must be usable once an autosave exists.
            Assert.True(gom.gameOverMenu.transform.GetChild(0).GetComponent<Button>().interactable);

            Press(KeyCode.Return);
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing, 15f));
            Engine.Frames(30);
            // The hero must be at least 0.3 units back towards the checkpoint, with health reset
            // to the 3 hearts the boot gives every hero.
            Assert.True(HeroAt().x < away.x - 0.3f, "hero at " + HeroAt() + ", left at " + away);
            Assert.Equal(3f, PlayerManager.Instance.ActiveCharacter.CharacterHealth.CurrentHealth);
            // The restored hero (its controller Init run again by the load) is grounded and walks.
            Assert.Equal(CSCharacterController.States.Grounded, PlayerManager.Instance.ActiveCharacter.CharacterController.State);
            // Walking again for 30 frames must cover more than 0.5 units, which shows the restored
            // controller takes input.
            Vector2 back = HeroAt();
            Engine.SetKey(KeyCode.D, true);
            Engine.Frames(30);
            Assert.True(HeroAt().x > back.x + 0.5f, "hero at " + HeroAt() + ", from " + back);
        }
    }
}
