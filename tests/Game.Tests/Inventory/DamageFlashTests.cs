using CrossingSouls.Combat;
using CrossingSouls.HUD;
using Tests.Hero;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Inventory
{
    /// <summary>The HUD's red damage flash when the hero is hit.</summary>
    public class DamageFlashTests : EngineTest
    {
        [Fact]
        public void A_hit_flashes_the_screen_red_as_strongly_as_the_remaining_health_says_then_fades_it_out()
        {
            HeroWorld.Game();
            HeroWorld.Map();
            var hero = HeroWorld.Hero(HeroWorld.Cell(3, 3));
            var effect = HUDController.DamageEffect;
            var red = ((Image)Inspector.Get(effect, "damageImage")).canvasRenderer;
            Inspector.Set(effect, "blinkIntensity", AnimationCurve.Linear(0, 1f, 1, 0.1f)); // less health, stronger flash
            Inspector.Set(effect, "keepIntensity", AnimationCurve.Linear(0, 0.5f, 1, 0.5f)); // fade-out time
            Engine.Frame();
            Assert.Equal(0f, red.GetAlpha());
            var enemy = new GameObject("Enemy");
            enemy.transform.position = HeroWorld.Cell(4, 3);
            enemy.AddComponent<CrossingSouls.ObjectWorldPosition>();

            hero.CharacterDamage.SendMessage("TakeDamage", new AttackInfo(enemy.GetComponent<CrossingSouls.ObjectWorldPosition>(), 1f));
            float peak = 0f;
            for (int i = 0; i < 10; i++) { Engine.Frame(); peak = Mathf.Max(peak, red.GetAlpha()); }
            Assert.Equal(1f - 0.9f * 2f / 3f, peak, 2);
            Engine.Frames(30);
            Assert.Equal(0f, red.GetAlpha());
        }
    }
}
