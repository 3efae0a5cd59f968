using System.Linq;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Entity.Core;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using tk2dRuntime.TileMap;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;

namespace Tests.Hero
{
    public class FxTests : EngineTest
    {
        static AnimationEvent Event(float weight, int param = 0)
        {
            return new AnimationEvent { intParameter = param, animatorClipInfo = new AnimatorClipInfo(null, weight) };
        }

        static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<SpriteRenderer>();
            return go;
        }

        /// <summary>The hero prefab's FX prefabs (set before its Awake makes their pools).</summary>
        static void Fxs(GameObject hero)
        {
            var fx = hero.GetComponent<CharacterFXs>();
            foreach (var n in new[] { "walkingDust", "landingDust", "jumpingDust", "waterSplash", "strikeBall" })
                Set(fx, n + "Prefab", Prefab(n));
        }

        static int Active(string name)
        {
            return Object.FindObjectsOfType<Transform>().Count(t => t.name == name && t.gameObject.activeInHierarchy);
        }

        [Fact]
        public void DustAndSplashComeFromTheirPoolsOnAnimationEventsAndDrowning()
        {
            Game();
            var tm = Map();
            tm.Map.SetTile(5, 3, 0, Water);
            var hero = HeroWorld.Hero(Cell(3, 3), prepare: Fxs);
            var anim = hero.CharacterAnimation;
            Engine.Frame();
            Assert.Equal(0, Active("walkingDust"));

            anim.RaiseWalkingDust(Event(1f));
            anim.RaiseLandingDust(Event(1f));
            anim.RaiseJumpingDust(Event(0.3f));                                   // a fading layer's event
            Assert.Equal(1, Active("walkingDust"));
            Assert.Equal(1, Active("landingDust"));
            Assert.Equal(0, Active("jumpingDust"));
            var dust = Object.FindObjectsOfType<Transform>().First(t => t.name == "walkingDust");
            Assert.True(Vector2.Distance(hero.Parent.PlayerWorldPosition.CurrentPosition, dust.position) < 1e-3f);

            Engine.SetKey(KeyCode.Space, true);
            Engine.Frames(3);
            Engine.SetKey(KeyCode.Space, false);
            anim.RaiseWalkingDust(Event(1f));                                     // no dust in the air
            Assert.Equal(1, Active("walkingDust"));

            Engine.Frames(60);
            hero.Parent.CSRigidbody.TraslateTo(Cell(5, 3), 0);
            Engine.Frames(2);
            Assert.Equal(CharacterDamage.States.Drown, hero.CharacterDamage.State);
            Assert.Equal(1, Active("waterSplash"));
        }

        [Fact]
        public void StepsLandingsAndAttacksSoundByEventAndFloor()
        {
            Game();
            var tm = Map();
            tm.Map.data.tileInfo = tm.Map.data.tileInfo.Concat(new[] { new TileInfo { stringVal = "Floor", intVal = 0, floatVal = 3 } }).ToArray();
            tm.Map.SetTile(4, 3, 0, 6);                                            // a metal platform
            var hero = HeroWorld.Hero(Cell(3, 3));
            var audio = hero.CharacterAudio;
            var clips = Get<ChrisAudioContainer>(audio, "characterAudioContainer");
            clips.generalAudio = ScriptableObject.CreateInstance<GeneralAudioContainer>();
            var metal = new[] { AudioClip.Create("metal", 4410, 1, 44100, false) };
            clips.generalAudio.footsteps = new System.Collections.Generic.List<Footstep>
                { new Footstep { tiletype = TileSubtype.Metal, leftFeet = metal, rightFeet = metal } };
            clips.generalAudio.metalLanding = metal[0];
            AudioSource foot = Get<AudioSource>(audio, "footAudioSource"), combat = Get<AudioSource>(audio, "combatAudioSource"),
                yield = Get<AudioSource>(audio, "yieldAudioSource");
            Engine.Frame();

            audio.PlayWalkingStepAudioClip(Event(1f, 1));                          // wood: no wood steps in the set
            audio.PlayLandingAudioClip(Event(1f));                                 // wood: no generic landing
            audio.PlayAttackAudioClip(Event(0.2f, 1));
            Assert.False(foot.isPlaying || combat.isPlaying || yield.isPlaying);

            hero.Parent.CSRigidbody.TraslateTo(Cell(4, 3), 0);
            Engine.Frame();
            audio.PlayWalkingStepAudioClip(Event(1f, 1));                          // the platform's value 3 is metal
            Assert.True(foot.isPlaying);
            foot.Stop();
            audio.PlayLandingAudioClip(Event(1f));
            Assert.True(foot.isPlaying);

            audio.PlayAttackAudioClip(Event(1f, 2));
            Assert.True(combat.isPlaying && yield.isPlaying);
        }

        [Fact]
        public void ASwingAtAnIncomingProjectileSendsItBackWithAStrikeFlash()
        {
            const int ProjectileLayer = 13;
            Game();
            Map();
            Camera.main.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>();
            var hero = HeroWorld.Hero(Cell(3, 3), prepare: h =>
            {
                Fxs(h);
                var melee = h.transform.Find("Combat/Weapon").GetComponent<CharacterMelee>();
                Set(melee, "canReturnProjectiles", true);
                Set(melee, "projectileAttackAngle", 90f);
                Set(melee, "projectileAttackMaxDistance", 2f);
                Set(melee, "projectileLayer", (LayerMask)(1 << ProjectileLayer));
            });
            var ball = Tests.Enemies.World.Entity("Ball", Vector2.zero, ProjectileLayer, typeof(Projectile));
            ball.tag = "Projectile";
            ball.transform.Find("Shadow/Collider").tag = "Projectile";
            ball.GetComponent<Projectile>().attackInfo = new AttackInfo(null, 1f);
            ball.GetComponent<Projectile>().returnable = true;
            Set(ball.GetComponent<Projectile>(), "ignoreTags", "");
            Engine.Frame();
            var shot = Projectile.Instantiate(ball, Cell(5, 3), new Vector2(-1f, 0f), 0f, 0);
            Engine.SetMousePosition(Camera.main.WorldToScreenPoint(Cell(8, 3)));

            Engine.SetMouseButton(0, true);
            Engine.Frame();
            Engine.SetMouseButton(0, false);
            var weapon = hero.transform.Find("Combat/Weapon").GetComponent<CharacterMelee>();
            Assert.Equal(CharacterMelee.States.ProjectileAttack, weapon.State);
            Assert.Equal(5, hero.CharacterAnimation.Animator.GetInteger("Attack"));
            Assert.True(Vector2.Distance(new Vector2(1.75f, 0f), shot.GetComponent<CSRigidbody>().Velocity) < 1e-3f);   // back, 1.75 times as fast
            Assert.Equal(1, Active("strikeBall"));
        }
    }
}
