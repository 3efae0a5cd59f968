using CrossingSouls.HUD;
using CrossingSouls.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Inventory
{
    /// <summary>The HUD's red damage flash when the hero is hit, in the booted game.</summary>
    public class DamageFlashTests : EngineTest
    {
        [Fact]
        public void A_hit_flashes_the_screen_red_as_strongly_as_the_remaining_health_says_then_fades_it_out()
        {
            NewGame();
            var hero = PlayerManager.Instance.ActiveCharacter;
            var effect = HUDController.DamageEffect;
            var red = ((Image)Inspector.Get(effect, "damageImage")).canvasRenderer;
            Assert.Equal(0f, red.GetAlpha());

            // The hit's loss of half the health, then the flash that CharacterDamage.HandleDamage runs for it.
            hero.CharacterHealth.UpdateHealth(-hero.CharacterHealth.TotalHealth / 2f);
            effect.Blink(hero);
            float peak = 0f;
            for (int i = 0; i < 10; i++) { Engine.Frame(); peak = Mathf.Max(peak, red.GetAlpha()); }
            Assert.Equal(((AnimationCurve)Inspector.Get(effect, "blinkIntensity")).Evaluate(0.5f), peak, 2);
            Engine.Frames(60);
            Assert.Equal(0f, red.GetAlpha());
        }
    }
}
