using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Levels
{
    /// <summary>SceneController.PrintScreen: a flash of the loader's fade image, kept, then faded out or handed on.</summary>
    public class PrintScreenTests : EngineTest
    {
        [Fact]
        public void A_print_screen_flashes_its_colour_keeps_it_then_hands_on_or_fades_out()
        {
            NewGame();
            Engine.Frames(60); // the level's own fade-out ends
            var image = (UnityEngine.UI.Image)Save.SaveKit.Get(Save.SaveKit.Get(GameManager.SceneController, "sceneLoader"), "_fadeImage");
            bool handedOn = false;

            // As a hero's death does it: a white frame, then a red one that fades out.
            GameManager.SceneController.PrintScreen(Color.white, 0.1f, 0f, 1f, () =>
            {
                handedOn = true;
                GameManager.SceneController.PrintScreen(Color.red, 0.1f, 0.5f, 0.8f);
            });
            Assert.Equal(Color.white, image.canvasRenderer.GetColor());
            Engine.Frames(3);
            Assert.Equal(1f, image.canvasRenderer.GetAlpha());      // kept
            Assert.True(RunUntil(() => handedOn, 1f));
            Assert.Equal(new Color(1f, 0f, 0f, 0.8f), image.canvasRenderer.GetColor());

            Engine.Frames(12);
            float a = image.canvasRenderer.GetAlpha();
            Assert.True(a > 0f && a < 0.8f, "fading: " + a);
            Assert.True(RunUntil(() => image.canvasRenderer.GetAlpha() == 0f, 1f));
            Assert.Equal(Color.red.r, image.canvasRenderer.GetColor().r);
        }
    }
}
