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

        internal static void MeleeWeapon(GameObject weapon)
        {
            var hitbox = weapon.AddComponent<BoxCollider2D>();
            hitbox.isTrigger = true;
            hitbox.enabled = false;
            var melee = weapon.AddComponent<CharacterMelee>();
            Set(melee, "attackEnergyCost", 5f);
            Set(melee, "maxAttacksInARow", 3);
            Set(melee, "coolDownTimeBetweenChains", 0.3f);
            var area = new[] { new HitboxOptions.AreaParameters { offset = Vector2.zero, size = new Vector2(0.6f, 0.6f) } };
            foreach (var n in new[] { "first", "second", "third" })
            {
                Set(melee, n + "AttackHitboxOptions", new HitboxOptions { shape = hitbox, areaDirections = new[] { area[0], area[0], area[0], area[0], area[0] } });
                var info = new AttackInfo();
                info.DamageOptions = new DamageOptions { damageType = DamageTypes.Fixed, damageOnHit = n == "third" ? 2f : 1f };
                Set(melee, n + "AttackInfo", info);
            }
        }

        [Fact]
        public void AttackPressesChainAlternatingHitsThenTheThirdAndHitTargets()
        {
            Game();
            Map();
            var hero = Hero<CSCharacterController, CharacterCombat>(Cell(3, 3), weapon: MeleeWeapon);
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
            var kevin = Hero<KevinController, KevinCombat>(Cell(3, 3), CharacterNames.Kevin);
            var animator = kevin.CharacterAnimation.Animator;
            foreach (var n in new[] { "Attack1", "Attack2", "Attack3" })
                animator.runtimeAnimatorController.AddState(n, new AnimationClip { name = n, length = 0.25f });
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
                Engine.Frames(20);
                Assert.Equal(CharacterCombat.States.Idle, kevin.CharacterCombat.State);
                Assert.Equal(0, animator.GetInteger("Attack"));
            }
        }

        [Fact]
        public void BigJoeBlocksWhileChargingThenReleasesTheShockwave()
        {
            Game();
            Map();
            var joe = Hero<BigJoeController, BigJoeCombat>(Cell(3, 3), CharacterNames.BigJoe, w =>
            {
                var melee = w.AddComponent<BigJoeMelee>();
                Set(melee, "firstAttackInfo", new AttackInfo(null, 1f));
                Set(melee, "blockingAttackInfo", new AttackInfo(null, 3f));
                Set(melee, "maxAttacksInARow", 3);
            }, animation: typeof(BigJoeAnimation));
            Set(joe.CharacterCombat, "blockChargeEnergyCost", 10f);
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
