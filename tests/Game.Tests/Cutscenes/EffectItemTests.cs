/*
 * Checks two screen effects driven by cutscene events. FadeInOut tints the scene loader's
 * full-screen image and PutCinematicBars slides the letterbox bars. Each effect is turned in at
 * 0.1 s and out at 1 s, over half a second each time. The effect objects are read through private
 * fields of the scene controller, and the effects are sampled once after the ins and once after
 * both outs.
 */
using CinemaDirector;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class EffectItemTests : EngineTest
    {
        [Fact]
        public void FadeAndBarItemsFadeTheScreenAndSlideTheLetterboxBars()
        {
            Save.SaveKit.Managers();
            var fade = Get<SceneLoader>(GameManager.SceneController, "sceneLoader").GetComponentInChildren<Image>().canvasRenderer;
            var bars = Get<CinematicBars>(GameManager.SceneController, "cinematicsBars");
            var up = Get<Image>(bars, "up").rectTransform;
            var down = Get<Image>(bars, "down").rectTransform;
            var cutscene = NewCutscene("Cutscene", 2f);
            var fadeIn = Global<FadeInOut>(cutscene, 0.1f, 0.5f);
            fadeIn.fade = FadeInOut.FadeType.In;
            fadeIn.color = Color.red;
            Global<FadeInOut>(cutscene, 1f, 0.5f).fade = FadeInOut.FadeType.Out;
            Global<PutCinematicBars>(cutscene, 0.1f, 0.5f).type = PutCinematicBars.FadeType.In;
            Global<PutCinematicBars>(cutscene, 1f, 0.5f).type = PutCinematicBars.FadeType.Out;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            // The fade-in runs from 0.1 to 0.6 s, so here the image is fully opaque red and both
            // bars sit at y 0.
            Engine.Frames(50); // 0.8 s
            Assert.Equal(1f, fade.GetColor().a, 2);
            Assert.Equal(1f, fade.GetColor().r);
            Assert.Equal(0f, fade.GetColor().g);
            Assert.Equal(0f, up.anchoredPosition.y, 2);
            Assert.Equal(0f, down.anchoredPosition.y, 2);

            // The outs run from 1 to 1.5 s, so the image is clear again and the bars rest 35 units
            // up and down.
            Engine.Frames(60); // 1.8 s
            Assert.Equal(0f, fade.GetColor().a, 2);
            Assert.Equal(35f, up.anchoredPosition.y, 2);
            Assert.Equal(-35f, down.anchoredPosition.y, 2);
        }
    }
}
