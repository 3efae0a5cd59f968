/*
 * Checks effects and sounds raised by the hero's animation clips. These are dust when walking,
 * jumping and landing, a splash when drowning, footsteps chosen by the floor's subtype, combat
 * sounds, and the flash when a swing sends a projectile back. Effects are counted by the names of
 * active objects in the scene, since pooled placeholders are switched off when done. Sounds are
 * checked through the hero's private audio sources. Most tests build the map and hero directly,
 * while the footstep test plays the booted first level.
 */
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
        static int Active(string name)
        {
            // Counts each Transform with that name whose object is active in the hierarchy, so
            // switched-off pool entries are not counted.
            return Object.FindObjectsOfType<Transform>().Count(t => t.name == name && t.gameObject.activeInHierarchy);
        }

        [Fact]
        public void WalkingJumpingLandingAndDrowningRaiseTheirDustAndSplashFromThePools()
        {
            Game();
            var tm = Map();
            // Water on layer 0 at column 5, two cells right of the start; it is only used at the
            // end of the test.
            tm.Map.SetTile(5, 3, 0, Water);
            var hero = HeroWorld.Hero(Cell(3, 3));
            Engine.Frame();
            Assert.Equal(0, Active("walkingDust"));

            // Walking left on A for 20 frames raises two or three dust puffs from the walk clip's
            // steps.
            Engine.SetKey(KeyCode.A, true);
            Engine.Frames(20);                                                     // the walk clip's steps
            Engine.SetKey(KeyCode.A, false);
            Assert.InRange(Active("walkingDust"), 2, 3);
            Engine.Frames(40);                                                     // the placeholders switch off
            Assert.Equal(0, Active("walkingDust"));

            // Three frames of Space start a jump: one jumpingDust at once, and the landing's dust
            // only after touching down within two seconds.
            Engine.SetKey(KeyCode.Space, true);
            Engine.Frames(3);
            Engine.SetKey(KeyCode.Space, false);
            Assert.Equal(1, Active("jumpingDust"));
            Assert.Equal(0, Active("landingDust"));
            Assert.True(Tests.Start.StartTests.RunUntil(() => Active("landingDust") == 1, 2f));
            Assert.Equal(0, Active("walkingDust"));                               // no steps in the air

            // After sixty frames the hero is put straight onto the water, to check that the splash
            // comes with the drown.
            Engine.Frames(60);
            hero.Parent.CSRigidbody.TraslateTo(Cell(5, 3), 0);
            Engine.Frames(2);
            Assert.Equal(CharacterDamage.States.Drown, hero.CharacterDamage.State);
            Assert.Equal(1, Active("waterSplash"));
        }

        [Fact]
        public void Walking_in_the_first_level_sounds_the_heros_steps()
        {
            var hero = PlayAs(CharacterNames.Chris);
            var foot = Get<AudioSource>(hero.CharacterAudio, "footAudioSource");
            // Standing still for 20 frames plays no step.
            Engine.Frames(20);
            Assert.False(foot.isPlaying);
            Engine.SetKey(KeyCode.D, true);
            // The foot source plays in bursts: on after 3 frames, off 10 frames later, on again 5
            // frames after that, one burst per foot.
            Engine.Frames(3);
            Assert.True(foot.isPlaying);                                           // the walk clip's left foot
            Engine.Frames(10);
            Assert.False(foot.isPlaying);
            Engine.Frames(5);
            Assert.True(foot.isPlaying);                                           // and its right foot
            Engine.SetKey(KeyCode.D, false);
        }

        [Fact]
        public void StepsLandingsAndAttacksSoundFromTheirClipsByTheFloor()
        {
            Game();
            var tm = Map();
            // Appends tile info at index 6, a Floor whose float value 3 the step sounds read as
            // metal; the map's default floor gives wood.
            tm.Map.data.tileInfo = tm.Map.data.tileInfo.Concat(new[] { new TileInfo { stringVal = "Floor", intVal = 0, floatVal = 3 } }).ToArray();
            // Columns 5 to 9 of row 3 on layer 0 become the metal platform.
            for (int x = 5; x < 10; x++) tm.Map.SetTile(x, 3, 0, 6);             // a metal platform
            var hero = HeroWorld.Hero(Cell(3, 3));
            var audio = hero.CharacterAudio;
            var clips = Get<ChrisAudioContainer>(audio, "characterAudioContainer");
            // A fresh audio container holding only metal steps and a metal landing, so any step or
            // landing heard must come from the metal floor.
            clips.generalAudio = ScriptableObject.CreateInstance<GeneralAudioContainer>();
            var metal = new[] { AudioClip.Create("metal", 4410, 1, 44100, false) };
            clips.generalAudio.footsteps = new System.Collections.Generic.List<Footstep>
                { new Footstep { tiletype = TileSubtype.Metal, leftFeet = metal, rightFeet = metal } };
            clips.generalAudio.metalLanding = metal[0];
            AudioSource foot = Get<AudioSource>(audio, "footAudioSource"), combat = Get<AudioSource>(audio, "combatAudioSource"),
                yield = Get<AudioSource>(audio, "yieldAudioSource");
            Engine.Frame();

            Engine.SetKey(KeyCode.A, true);                                        // wood: no wood steps in the set
            Engine.Frames(20);
            Engine.SetKey(KeyCode.A, false);
            // No step plays because the set has no footsteps for that floor.
            Assert.False(foot.isPlaying);

            // Column 7 lies in the middle of the platform.
            hero.Parent.CSRigidbody.TraslateTo(Cell(7, 3), 0);
            Engine.Frames(2);
            Engine.SetKey(KeyCode.D, true);                                        // the platform's value 3 is metal
            Engine.Frames(3);
            Engine.SetKey(KeyCode.D, false);
            // A metal step plays within three frames of walking right and stops ten frames later,
            // so the jump starts with the source quiet.
            Assert.True(foot.isPlaying);
            Engine.Frames(10);
            Assert.False(foot.isPlaying);
            Engine.SetKey(KeyCode.Space, true);
            Engine.Frames(3);
            Engine.SetKey(KeyCode.Space, false);
            Assert.True(Tests.Start.StartTests.RunUntil(() => foot.isPlaying, 2f)); // its landing
            Assert.Equal(CSCharacterController.States.Grounded, hero.CharacterController.State);

            Engine.Frames(10);
            // One click; two frames later both the combat and the yield sources are playing.
            Engine.SetMouseButton(0, true);
            Engine.Frame();
            Engine.SetMouseButton(0, false);
            Engine.Frame();
            Assert.True(combat.isPlaying && yield.isPlaying);
        }

        [Fact]
        public void ASwingAtAnIncomingProjectileSendsItBackWithAStrikeFlash()
        {
            // The layer the ball is put on, which the weapon's projectileLayer mask selects as 1
            // << 13.
            const int ProjectileLayer = 13;
            Game();
            Map();
            Camera.main.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>();
            // The prepare callback sets the weapon's fields before the hero first wakes: returns
            // allowed, within a 90 degree angle and a distance of 2.
            var hero = HeroWorld.Hero(Cell(3, 3), prepare: h =>
            {
                var melee = h.transform.Find("Combat/Weapon").GetComponent<CharacterMelee>();
                Set(melee, "canReturnProjectiles", true);
                Set(melee, "projectileAttackAngle", 90f);
                Set(melee, "projectileAttackMaxDistance", 2f);
                Set(melee, "projectileLayer", (LayerMask)(1 << ProjectileLayer));
            });
            // A projectile template on that layer, tagged Projectile on both the object and its
            // shadow collider.
            var ball = Tests.Enemies.World.Entity("Ball", Vector2.zero, ProjectileLayer, typeof(Projectile));
            ball.tag = "Projectile";
            ball.transform.Find("Shadow/Collider").tag = "Projectile";
            ball.GetComponent<Projectile>().attackInfo = new AttackInfo(null, 1f);
            ball.GetComponent<Projectile>().returnable = true;
            Set(ball.GetComponent<Projectile>(), "ignoreTags", "");
            Engine.Frame();
            // A copy fired from column 5 toward the hero at column 3, moving left with velocity
            // (-1, 0).
            var shot = Projectile.Instantiate(ball, Cell(5, 3), new Vector2(-1f, 0f), 0f, 0);
            // The mouse at column 8 aims the swing right, toward the incoming ball.
            Engine.SetMousePosition(Camera.main.WorldToScreenPoint(Cell(8, 3)));
            var logs = Tests.Dialogue.DialogueKit.Logs();

            Engine.SetMouseButton(0, true);
            Engine.Frame();
            Engine.SetMouseButton(0, false);
            var weapon = hero.transform.Find("Combat/Weapon").GetComponent<CharacterMelee>();
            // The swing becomes a projectile attack with Attack set to 5, and the ball's velocity
            // flips from (-1, 0) to (1.75, 0).
            Assert.Equal(CharacterMelee.States.ProjectileAttack, weapon.State);
            Assert.Equal(5, hero.CharacterAnimation.Animator.GetInteger("Attack"));
            Assert.True(Vector2.Distance(new Vector2(1.75f, 0f), shot.GetComponent<CSRigidbody>().Velocity) < 1e-3f);   // back, 1.75 times as fast
            Assert.Equal(1, Active("strikeBall"));
            Engine.Frames(30);                                                   // the deflection's clip plays out
            Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));  // a message or a clip event that throws is logged
        }
    }
}
