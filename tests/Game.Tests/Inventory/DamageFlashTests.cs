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

            // A hit of half the health (its sounds play, then the flash and the invulnerability after it).
            var enemy = Tests.Hero.HeroWorld.Enemy(hero.Parent.PlayerWorldPosition.CurrentPosition + Vector2.right);
            hero.CharacterDamage.SendMessage("TakeDamage", new CrossingSouls.Combat.AttackInfo(enemy, hero.CharacterHealth.TotalHealth / 2f));
            float peak = 0f;
            bool invulnerable = false;
            for (int i = 0; i < 20; i++)
            {
                Engine.Frame();
                peak = Mathf.Max(peak, red.GetAlpha());
                invulnerable |= hero.CharacterDamage.Invulnerability;        // once the hit-stop ends
            }
            Assert.Equal(((AnimationCurve)Inspector.Get(effect, "blinkIntensity")).Evaluate(0.5f), peak, 2);
            Assert.True(invulnerable);
            Engine.Frames(60);
            Assert.Equal(0f, red.GetAlpha());
        }
    }
}
