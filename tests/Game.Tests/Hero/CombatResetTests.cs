/*
 * Checks that damage taken mid-attack puts combat back to Idle, both for the default hero's melee
 * weapon and for Kevin's attack counter on his animator. Click is a helper the other hero tests
 * share for a single left-click.
 */
using CrossingSouls.Combat;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;

namespace Tests.Hero
{
    /// <summary>A hit on the hero breaks off its attack (CharacterCombat and Kevin's own reset).</summary>
    public class CombatResetTests : EngineTest
    {
        /// <summary>
        /// Holds the left button for exactly one frame and releases it afterwards, so the following
        /// frame sees it up.
        /// </summary>
        internal static void Click()
        {
            Engine.SetMouseButton(0, true);
            Engine.Frame();
            Engine.SetMouseButton(0, false);
        }

        [Fact]
        public void A_hit_mid_attack_puts_combat_and_the_weapon_back_to_idle()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            var melee = hero.transform.Find("Combat/Weapon").GetComponent<CharacterMelee>();
            Engine.Frame();
            Click();
            Engine.Frames(7);                                                               // the clip's hit frame
            Assert.Equal(CharacterCombat.States.Attacking, hero.CharacterCombat.State);
            Assert.True(melee.GetComponent<BoxCollider2D>().enabled);
            // TakeDamage arrives while the weapon's collider is on; the hit must switch the
            // collider off and return both state machines to Idle.
            hero.CharacterDamage.SendMessage("TakeDamage", new AttackInfo(Enemy(Cell(4, 3)), 1f));
            Assert.Equal(CharacterCombat.States.Idle, hero.CharacterCombat.State);
            Assert.Equal(CharacterMelee.States.Idle, melee.State);
            Assert.False(melee.GetComponent<BoxCollider2D>().enabled);
            // Deactivates the first party, so Kevin's party at the same cell is the one left
            // running.
            hero.transform.parent.gameObject.SetActive(false);

            var kevin = HeroWorld.Hero(Cell(3, 3), CharacterNames.Kevin);
            var animator = kevin.CharacterAnimation.Animator;
            Engine.Frame();
            Click();
            Assert.Equal(CharacterCombat.States.Attacking, kevin.CharacterCombat.State);
            // Kevin's attack is tracked by the animator's Attack integer: 1 for the first swing, 0
            // once reset.
            Assert.Equal(1, animator.GetInteger("Attack"));
            kevin.CharacterDamage.SendMessage("TakeDamage", new AttackInfo(Enemy(Cell(4, 3)), 1f));
            Assert.Equal(CharacterCombat.States.Idle, kevin.CharacterCombat.State);
            Assert.Equal(0, animator.GetInteger("Attack"));
        }
    }
}
