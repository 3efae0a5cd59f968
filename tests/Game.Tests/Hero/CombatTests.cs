/*
 * Plays melee attacks, in the booted first level or on the test map, and checks states, animator,
 * damage dealt and energy spent. Chris's swing is aimed with the mouse and strikes a fabricated
 * target. Kevin's combo steps through his three attack states. Big Joe holds and releases Space to
 * block, charge and set up a shockwave. Hits on the target are recorded by a small component
 * rather than by an enemy's own damage handling.
 */
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;
using static Parts;
using static Tests.Save.SceneSaveTests;

namespace Tests.Hero
{
    public class CombatTests : EngineTest
    {
        /// <summary>What an enemy's damage area receives (the test's target).</summary>
        public class Target : MonoBehaviour
        {
            /// <summary>
            /// Every AttackInfo received, in order; TakeDamage is private, so only a message call
            /// such as SendMessage reaches it.
            /// </summary>
            public List<AttackInfo> hits = new List<AttackInfo>();
            void TakeDamage(AttackInfo info) { hits.Add(info); }
        }

        [Fact]
        public void A_click_swings_Chris_at_the_mouse_hits_ahead_chains_on_a_second_click_and_comes_back_to_idle()
        {
            var hero = PlayAs(CharacterNames.Chris);
            var melee = hero.transform.Find("Combat/Weapon").GetComponent<CharacterMelee>();
            var animator = hero.CharacterAnimation.Animator;
            Vector2 at = hero.Parent.PlayerWorldPosition.CurrentPosition;
            var target = new GameObject("Target");
            // The target is built inactive and switched on once its shadow, sprite, world
            // position, receiver and collider are all in place, so it wakes complete.
            target.SetActive(false);
            Child(target, "Shadow").AddComponent<SpriteRenderer>();
            Child(target, "Sprite");
            target.AddComponent<ObjectWorldPosition>();
            var received = target.AddComponent<Target>();
            // A 0.2 radius placed 0.4 to the right puts the target where the swing ahead of the
            // hero is asserted to hit it.
            target.AddComponent<CircleCollider2D>().radius = 0.2f;
            target.transform.position = at + new Vector2(0.4f, 0f);           // ahead, on the right
            target.SetActive(true);
            // Putting the mouse one unit to the right aims the swing right, which selects the
            // SecondAttack Right clip.
            Engine.SetMousePosition(Camera.main.WorldToScreenPoint(at + Vector2.right));
            Engine.Frame();

            CombatResetTests.Click();
            // The first click opens with the weapon's SecondAttack state, not FirstAttack.
            Assert.Equal(CharacterMelee.States.SecondAttack, melee.State);
            Assert.Equal(CharacterCombat.States.Attacking, hero.CharacterCombat.State);
            Assert.True(In(animator, "Attack.SecondAttack"));
            Assert.Equal("SecondAttack Right", animator.GetCurrentAnimatorClipInfo(0)[0].clip.name);
            Assert.Empty(received.hits);
            Engine.Frames(8);                                                  // the clip's push, then its hit frame
            // After the swing, energy reads 95 and the single hit carries damage 1.
            Assert.Equal(95f, hero.CharacterHealth.CurrentEnergy);
            Assert.Single(received.hits);
            Assert.Equal(1f, received.hits[0].DamageOptions.damageOnHit);
            Assert.True(melee.GetComponent<BoxCollider2D>().enabled);
            Engine.Frames(5);
            Assert.False(melee.GetComponent<BoxCollider2D>().enabled);         // the clip closes its hit window

            CombatResetTests.Click();                                                           // chained at the clip's chain frame
            // The second click, made while the first swing plays, chains into FirstAttack within a
            // second.
            Assert.True(Tests.Start.StartTests.RunUntil(() => melee.State == CharacterMelee.States.FirstAttack, 1f));
            Assert.True(In(animator, "Attack.FirstAttack"));
            Assert.True(Tests.Start.StartTests.RunUntil(() => In(animator, "Idle"), 2f));
            Assert.Equal(CharacterMelee.States.Idle, melee.State);
            Assert.Equal(CharacterCombat.States.Idle, hero.CharacterCombat.State);
            // Both swings reached the target, one hit each.
            Assert.Equal(2, received.hits.Count);
        }

        [Fact]
        public void Kevins_combo_plays_his_three_attacks_and_comes_back_to_idle_after_each()
        {
            var kevin = PlayAs(CharacterNames.Kevin);
            var animator = kevin.CharacterAnimation.Animator;
            // The loop's asserts rely on the combat type that PlayAs gave him.
            Assert.NotNull(kevin.CharacterCombat.CombatType);

            // Four clicks: (hit - 1) % 3 + 1 gives Attack1, Attack2, Attack3, then Attack1 again,
            // so the fourth shows the combo starting over.
            for (int hit = 1; hit <= 4; hit++)
            {
                CombatResetTests.Click();
                Assert.Equal(CharacterCombat.States.Attacking, kevin.CharacterCombat.State);
                Assert.True(In(animator, "Attack" + ((hit - 1) % 3 + 1)));
                // Thirty frames let each attack end, resetting Attack to 0 and returning to Idle
                // before the next click.
                Engine.Frames(30);
                Assert.Equal(CharacterCombat.States.Idle, kevin.CharacterCombat.State);
                Assert.Equal(0, animator.GetInteger("Attack"));
                Assert.True(In(animator, "Idle"));
            }
        }

        [Fact]
        public void BigJoeBlocksWhileChargingThenReleasesTheShockwave()
        {
            Game();
            Map();
            var joe = HeroWorld.Hero(Cell(3, 3), CharacterNames.BigJoe);
            var melee0 = joe.transform.Find("Combat/Weapon").GetComponent<BigJoeMelee>();
            var animator = joe.CharacterAnimation.Animator;
            Engine.Frame();

            // Holding Space makes Big Joe block and charge, and energy drains over the 40 frames.
            Engine.SetKey(KeyCode.Space, true);
            Engine.Frame();
            Assert.Equal(CharacterCombat.States.Blocking, joe.CharacterCombat.State);
            Assert.True(animator.GetBool("Blocking"));
            Engine.Frames(40);                                                   // a full charge of the clip
            Assert.True(joe.CharacterHealth.CurrentEnergy < 100f);

            var owp = Enemy(Vector2.zero);
            // An enemy hit during the block leaves health at its full 3 and keeps him blocking.
            joe.CharacterDamage.SendMessage("TakeDamage", new AttackInfo(owp, 1f));
            Assert.Equal(3f, joe.CharacterHealth.CurrentHealth);                 // blocked
            Assert.Equal(CharacterCombat.States.Blocking, joe.CharacterCombat.State);

            // Releasing Space turns the charge into the weapon's ProjectileAttack, whose pending
            // attack carries damage 3.
            Engine.SetKey(KeyCode.Space, false);
            Engine.Frame();
            Assert.Equal(CharacterMelee.States.ProjectileAttack, melee0.State);
            Assert.True(animator.GetBool("Blocking Charge"));
            Assert.Equal(3f, Get<AttackInfo>(melee0, "_currentAttackInfo").DamageOptions.damageOnHit);
        }
    }
}
