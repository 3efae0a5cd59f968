using CinemaDirector;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class PlayerItemTests : EngineTest
    {
        [Fact]
        public void ChangeMaterialSetsTheActiveSpritesDuatFlagFromItsField()
        {
            PlayingGame();
            var material = PlayerManager.Instance.ActiveCharacter.transform.Find("Sprite").GetComponent<SpriteRenderer>().material;
            var cutscene = NewCutscene("Cutscene", 1f);
            Global<ChangeMaterial>(cutscene, 0.1f).Duat = true;
            Global<ChangeMaterial>(cutscene, 0.3f).Duat = false;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(12);
            Assert.Equal(1f, material.GetFloat("IsDuat"));
            Engine.Frames(12);
            Assert.Equal(0f, material.GetFloat("IsDuat"));
        }
    }
}
