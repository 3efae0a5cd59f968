using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;
using static Parts;

namespace Tests.Hero
{
    public class CombatTests : EngineTest
    {
        /// <summary>What an enemy's damage area receives (the test's target).</summary>
        public class Target : MonoBehaviour
        {
            public List<AttackInfo> hits = new List<AttackInfo>();
            void TakeDamage(AttackInfo info) { hits.Add(info); }
        }

        [Fact]
        public void AttackPressesChainAlternatingHitsThenTheThirdAndHitTargets()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            var melee = hero.transform.Find("Combat/Weapon").GetComponent<CharacterMelee>();
            var target = new GameObject("Target");
            target.SetActive(false);
            Child(target, "Shadow").AddComponent<SpriteRenderer>();
            Child(target, "Sprite");
            target.AddComponent<ObjectWorldPosition>();
            var received = target.AddComponent<Target>();
            target.AddComponent<CircleCollider2D>().radius = 0.2f;
            target.transform.position = hero.Parent.PlayerWorldPosition.CurrentPosition;
            target.SetActive(true);
            Engine.Frame();

            Engine.SetMouseButton(0, true);
            Engine.Frame();
            Engine.SetMouseButton(0, false);
            Assert.Equal(CharacterMelee.States.SecondAttack, melee.State);
            Assert.Equal(CharacterCombat.States.Attacking, hero.CharacterCombat.State);

            hero.CharacterCombat.CombatType.PushCharacter();                          // animation events of the clip
            hero.CharacterCombat.CombatType.AttackAnimationStatus(1, ViewingDirections.Right);
            Engine.Frames(2);
            Assert.Equal(95f, hero.CharacterHealth.CurrentEnergy);
            Assert.Single(received.hits);
            Assert.Equal(1f, received.hits[0].DamageOptions.damageOnHit);

            hero.CharacterCombat.CombatType.AttackAnimationStatus(2, ViewingDirections.Right);
            Engine.SetMouseButton(0, true);
            Engine.Frame();
            Engine.SetMouseButton(0, false);
            hero.CharacterCombat.CombatType.AttackAnimationStatus(3, ViewingDirections.Right);
            Engine.Frame();
            Assert.Equal(CharacterMelee.States.FirstAttack, melee.State);

            Engine.SetMouseButton(0, true);
            Engine.Frame();
            Engine.SetMouseButton(0, false);
            hero.CharacterCombat.CombatType.AttackAnimationStatus(3, ViewingDirections.Right);
            hero.CharacterAnimation.Animator.Play("Attack.ThirdAttack");             // the animator follows "Attack" = 4
            Engine.Frame();
            Assert.Equal(CharacterMelee.States.ThirdAttack, melee.State);

            Engine.Frames(40);                                                        // the clip runs to its end
            Assert.Equal(CharacterMelee.States.Idle, melee.State);
            Assert.Equal(CharacterCombat.States.Idle, hero.CharacterCombat.State);
        }

        [Fact]
        public void KevinCyclesHisThreeAttacksWithItsCombatTypeReady()
        {
            Game();
            Map();
            var kevin = HeroWorld.Hero(Cell(3, 3), CharacterNames.Kevin);
            var animator = kevin.CharacterAnimation.Animator;
            Engine.Frame();
            Assert.NotNull(kevin.CharacterCombat.CombatType);
            kevin.CharacterCombat.CombatType.PushCharacter();                  // an animation event on Kevin's clip

            for (int hit = 1; hit <= 4; hit++)
            {
                Engine.SetMouseButton(0, true);
                Engine.Frame();
                Engine.SetMouseButton(0, false);
                Assert.Equal(CharacterCombat.States.Attacking, kevin.CharacterCombat.State);
                Assert.Equal((hit - 1) % 3 + 1, animator.GetInteger("Attack"));
                animator.Play("Attack" + ((hit - 1) % 3 + 1));
                Engine.Frames(35);
                Assert.Equal(CharacterCombat.States.Idle, kevin.CharacterCombat.State);
                Assert.Equal(0, animator.GetInteger("Attack"));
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

            Engine.SetKey(KeyCode.Space, true);
            animator.Play("Block.Idle");                                         // the animator follows "Blocking"
            Engine.Frame();
            Assert.Equal(CharacterCombat.States.Blocking, joe.CharacterCombat.State);
            Assert.True(animator.GetBool("Blocking"));
            Engine.Frames(40);                                                   // a full charge of the clip
            Assert.True(joe.CharacterHealth.CurrentEnergy < 100f);

            var owp = Enemy(Vector2.zero);
            joe.CharacterDamage.SendMessage("TakeDamage", new AttackInfo(owp, 1f));
            Assert.Equal(3f, joe.CharacterHealth.CurrentHealth);                 // blocked
            Assert.Equal(CharacterCombat.States.Blocking, joe.CharacterCombat.State);

            Engine.SetKey(KeyCode.Space, false);
            Engine.Frame();
            Assert.Equal(CharacterMelee.States.ProjectileAttack, melee0.State);
            Assert.True(animator.GetBool("Blocking Charge"));
            Assert.Equal(3f, Get<AttackInfo>(melee0, "_currentAttackInfo").DamageOptions.damageOnHit);
        }
    }
}
