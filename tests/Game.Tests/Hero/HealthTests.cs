using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;

namespace Tests.Hero
{
    public class HealthTests : EngineTest
    {
        static ObjectWorldPosition Enemy(Vector2 at)
        {
            var go = new GameObject("Enemy");
            go.SetActive(false);
            go.tag = "Enemy";
            Child(go, "Shadow").AddComponent<SpriteRenderer>();
            Child(go, "Sprite").AddComponent<SpriteRenderer>();
            var owp = go.AddComponent<ObjectWorldPosition>();
            go.transform.position = at;
            go.SetActive(true);
            return owp;
        }

        [Fact]
        public void AHitTakesHealthThenTheHeroIsBrieflyInvulnerable()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            Engine.Frame();
            int damaged = 0;
            hero.CharacterDamage.OnCharacterDamaged += (n, d) => damaged++;
            var hit = new AttackInfo(Enemy(Cell(4, 3)), 1f);

            hero.CharacterDamage.SendMessage("TakeDamage", hit);
            hero.CharacterAnimation.Animator.Play("Damaged");            // the "Damaged" trigger's transition
            Assert.Equal(2f, hero.CharacterHealth.CurrentHealth);
            Assert.Equal(CharacterDamage.States.Damaged, hero.CharacterDamage.State);
            Assert.Equal(1, damaged);

            hero.CharacterDamage.SendMessage("TakeDamage", hit);          // the same attack counts once
            Engine.Frames(30);                                            // hit freeze, then invulnerability
            Assert.True(hero.CharacterDamage.Invulnerability);
            hero.CharacterAnimation.Animator.Play("Idle");
            Engine.Frames(2);
            Assert.Equal(CharacterDamage.States.Normal, hero.CharacterDamage.State);
            hero.CharacterDamage.SendMessage("TakeDamage", new AttackInfo(Enemy(Cell(4, 3)), 1f));
            Assert.Equal(2f, hero.CharacterHealth.CurrentHealth);

            Engine.Frames(60);
            Assert.False(hero.CharacterDamage.Invulnerability);
            hero.CharacterDamage.SendMessage("TakeDamage", new AttackInfo(Enemy(Cell(4, 3)), 1f));
            Assert.Equal(1f, hero.CharacterHealth.CurrentHealth);
            Assert.Equal(2, damaged);
        }
    }
}
