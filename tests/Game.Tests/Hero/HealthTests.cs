/*
 * Checks the hero's health and energy rules. These cover a hit's damage and the invulnerability
 * after it, drowning in water and reappearing hurt, exhaustion when energy runs out, healing
 * clamped to the total, the red pulse at one heart, and death ending the game. Most tests build
 * the game, map and hero directly and deliver damage by SendMessage to the hero's damage
 * component; the death test plays the booted first level. Static events are subscribed inside try
 * blocks and removed in finally, so a failing assert leaves no handler behind for later tests.
 */
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;
using static Parts;

namespace Tests.Hero
{
    public class HealthTests : EngineTest
    {
        [Fact]
        public void AHitTakesHealthThenTheHeroIsBrieflyInvulnerable()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            Engine.Frame();
            int damaged = 0;
            // Counts each hit that is actually applied, to show that a repeated attack is not
            // counted twice.
            hero.CharacterDamage.OnCharacterDamaged += (n, d) => damaged++;
            var hit = new AttackInfo(Enemy(Cell(4, 3)), 1f);

            // One hit of 1 takes the hero from 3 to 2 and puts him in Damaged.
            hero.CharacterDamage.SendMessage("TakeDamage", hit);
            Assert.Equal(2f, hero.CharacterHealth.CurrentHealth);
            Assert.Equal(CharacterDamage.States.Damaged, hero.CharacterDamage.State);
            Assert.Equal(1, damaged);

            hero.CharacterDamage.SendMessage("TakeDamage", hit);          // the same attack counts once
            Engine.Frame();
            Assert.True(hero.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Damaged"));
            Engine.Frames(30);                                            // hit freeze, the clip's end, then invulnerability
            Assert.True(hero.CharacterDamage.Invulnerability);
            Assert.Equal(CharacterDamage.States.Normal, hero.CharacterDamage.State);
            // A new attack during invulnerability leaves health at 2.
            hero.CharacterDamage.SendMessage("TakeDamage", new AttackInfo(Enemy(Cell(4, 3)), 1f));
            Assert.Equal(2f, hero.CharacterHealth.CurrentHealth);

            // Sixty more frames end the invulnerability, so the next hit lands: health goes from 2
            // to 1 and the counter reaches 2.
            Engine.Frames(60);
            Assert.False(hero.CharacterDamage.Invulnerability);
            hero.CharacterDamage.SendMessage("TakeDamage", new AttackInfo(Enemy(Cell(4, 3)), 1f));
            Assert.Equal(1f, hero.CharacterHealth.CurrentHealth);
            Assert.Equal(2, damaged);
        }

        [Fact]
        public void WalkingIntoWaterDrownsThenTheHeroReappearsOnFloorHurt()
        {
            Game();
            var tm = Map();
            tm.Map.SetTile(5, 3, 0, Water);
            var hero = HeroWorld.Hero(Cell(3, 3));
            // Set by the static drown event to the position where the hero went under.
            Vector2? drownedAt = null;
            System.Action<Vector2> onDrown = p => drownedAt = p;
            CharacterDamage.OnCharacterDrown += onDrown;
            try
            {
                Engine.Frame();
                Engine.SetKey(KeyCode.D, true);
                // Walks right from column 3 for up to 120 frames, stopping as soon as the drown
                // starts.
                for (int i = 0; i < 120 && hero.CharacterDamage.State != CharacterDamage.States.Drown; i++)
                    Engine.Frame();
                Engine.SetKey(KeyCode.D, false);

                Assert.Equal(CharacterDamage.States.Drown, hero.CharacterDamage.State);
                Assert.NotNull(drownedAt);
                // The drown is reported on the water tile at column 5, and the shadow is hidden
                // while it plays.
                Assert.Equal(5, tm.GetTile(drownedAt.Value).X);
                Assert.False(hero.Parent.PlayerWorldPosition.ShadowRenderer.enabled);

                Engine.Frames(40);                                        // the drown clip plays to its end
                Assert.Equal(4, hero.Parent.CSRigidbody.CurrentTile.X);   // back on the last floor tile
                Assert.True(hero.Parent.PlayerWorldPosition.ShadowRenderer.enabled);
                Assert.Equal(2.75f, hero.CharacterHealth.CurrentHealth);  // the water's own hit
            }
            finally { CharacterDamage.OnCharacterDrown -= onDrown; }
        }

        [Fact]
        public void EmptyEnergyExhaustsUntilItRefillsFaster()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            var health = hero.CharacterHealth;
            var sweat = hero.transform.Find("Sprite/Sweat").gameObject;
            Engine.Frame();

            // Taking 75 energy shows the sweat; the next -100 empties it, and within two frames
            // the hero is Exhausted with the animator's flag raised.
            health.UpdateEnergy(-75f);
            Engine.Frame();
            Assert.True(sweat.activeSelf);
            health.UpdateEnergy(-100f);
            Engine.Frames(2);
            Assert.Equal(CharacterHealth.States.Exhausted, health.State);
            Assert.True(hero.CharacterAnimation.Animator.GetBool("Exhausted"));

            Engine.Frames(60);                                           // 10/s, four times faster while exhausted
            // Four times 10 per second is 40 per second, and the asserted 38 to 44 matches about
            // one second of that refill.
            Assert.InRange(health.CurrentEnergy, 38f, 44f);
            // A hundred more frames refill enough to be Alive again, with the flag cleared.
            Engine.Frames(100);
            Assert.Equal(CharacterHealth.States.Alive, health.State);
            Assert.False(hero.CharacterAnimation.Animator.GetBool("Exhausted"));
        }

        [Fact]
        public void HealingPlaysItsParticlesAndTheHealthIsClampedToTheTotal()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            Engine.Frame();
            float shown = -1;
            // Records the value the health handler passes on.
            hero.CharacterHealth.UpdateHealthHandler += (v, total) => shown = v;
            hero.CharacterHealth.SetCurrentHealth(1f);

            // Healing 5 from 1 would give 6, but health stops at the total of 3, which is the
            // value the handler reports and 100 percent.
            hero.CharacterHealth.UpdateHealth(5f);
            Assert.Equal(3f, hero.CharacterHealth.CurrentHealth);
            Assert.Equal(3f, shown);
            Assert.True(hero.transform.Find("Sprite/Healing/Particles").GetComponent<ParticleSystem>().isPlaying);
            Assert.Equal(100, hero.CharacterHealth.GetPercentageHealth());
        }

        [Fact]
        public void AtOneHeartTheActiveHeroPulsesRed()
        {
            Game();
            Map();
            var hero = HeroWorld.Hero(Cell(3, 3));
            Engine.Frame();
            // With one heart left, after 30 frames the sprite's colour is no longer white.
            hero.CharacterHealth.SetCurrentHealth(1f);
            Engine.Frames(30);
            Assert.NotEqual(Color.white, hero.Parent.PlayerWorldPosition.SpriteRenderer.color);
            // Healing one heart ends the pulse; after 130 frames the colour is white again.
            hero.CharacterHealth.UpdateHealth(1f);
            Engine.Frames(130);
            Assert.Equal(Color.white, hero.Parent.PlayerWorldPosition.SpriteRenderer.color);
        }

        [Fact]
        public void ALivingHerosDeathEndsTheGameAndItsDeathClipRaisesOnCharacterDeath()
        {
            var hero = PlayAs(CharacterNames.Chris);
            var animator = hero.CharacterAnimation.Animator;
            CharacterManager dead = null;
            System.Action<CharacterManager> onDeath = c => dead = c;
            CharacterHealth.OnCharacterDeath += onDeath;
            try
            {
                // A 20-damage hit from an enemy at the hero's own position: health ends at 0, not
                // below, and the game moves to GameOver at once.
                hero.CharacterDamage.SendMessage("TakeDamage", new AttackInfo(Enemy(hero.Parent.PlayerWorldPosition.CurrentPosition), 20f));
                Assert.Equal(0f, hero.CharacterHealth.CurrentHealth);
                Assert.Equal(CharacterHealth.States.Dead, hero.CharacterHealth.State);
                Assert.Equal(GameManager.States.GameOver, GameManager.State);
                Assert.False(hero.CharacterController.CharacterCanMove());

                Assert.True(Tests.Start.StartTests.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("Death"), 2f)); // the hit's clip ends
                // The death event is not raised by the hit itself but from the death clip, once
                // three quarters of it have played.
                Assert.Null(dead);
                Assert.True(Tests.Start.StartTests.RunUntil(() => dead != null, 2f));  // three quarters of the death clip
                Assert.Same(hero, dead);
                Assert.True(animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.75f);
            }
            finally { CharacterHealth.OnCharacterDeath -= onDeath; }
        }
    }
}
