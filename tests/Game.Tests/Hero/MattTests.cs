/*
 * Drives Matt, the hero with a jetpack and a gun, through simulated key and mouse input frame by
 * frame, and checks his state, energy, animation and the objects his gun spawns. Most tests build
 * the game and map, spawn Matt, and then alternate Engine input calls with Engine.Frames so the
 * game's update has seen each input before the asserts run. Two helpers turn a world point into a
 * mouse position and wrap a timed key press. The radar test adds tagged targets on the Enemy layer
 * and checks which one the radar picks, marks and homes on.
 */
using System.Collections.Generic;
using System.Linq;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;
using static Parts;

namespace Tests.Hero
{
    public class MattTests : EngineTest
    {
        const int TargetLayer = 9;                                       // "Enemy", what the radar targets

        /// <summary>Matt from the host's party prefab (jetpack, gun with its target radar) and the scene's camera.</summary>
        static CharacterManager Matt()
        {
            // Both camera components go on the main camera before Matt is spawned at tile (3, 3),
            // so they are in place from his first frame.
            Camera.main.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
            Camera.main.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake>();
            return HeroWorld.Hero(Cell(3, 3), CharacterNames.Matt);
        }

        /// <summary>
        /// Projects a world point at depth 0 through the main camera into screen pixels, the form
        /// Engine.SetMousePosition takes. The result depends on where the camera is at the moment
        /// of the call.
        /// </summary>
        static Vector3 Screen(Vector2 world) { return Camera.main.WorldToScreenPoint(new Vector3(world.x, world.y, 0)); }

        /// <summary>
        /// Holds the key for the given number of frames, releases it, and runs one more frame so
        /// the release is processed before the caller asserts.
        /// </summary>
        static void Press(KeyCode key, int frames = 1)
        {
            Engine.SetKey(key, true);
            Engine.Frames(frames);
            Engine.SetKey(key, false);
            Engine.Frame();
        }

        [Fact]
        public void MattsJetpackLiftsHimWhileHeldAndDrainsEnergy()
        {
            Game();
            Map();
            var matt = Matt();
            var pwp = matt.Parent.PlayerWorldPosition;
            var particles = matt.transform.Find("Jetpack").GetComponent<ParticleSystem>();
            var audio = matt.GetComponent<AudioSource>();
            Engine.Frame();

            // Space is held for 60 frames. The asserts expect Matt to be in the air near one level
            // up, with the jetpack particles and the Jetpack clip playing while the key stays
            // down.
            Engine.SetKey(KeyCode.Space, true);
            Engine.Frames(60);
            Assert.Equal(CSCharacterController.States.InAir, matt.CharacterController.State);
            Assert.InRange(pwp.SpriteHeight, 0.4f, 1.1f);                      // hovers near one level up
            Assert.InRange(matt.CharacterHealth.CurrentEnergy, 75f, 81f);       // 10 to launch, 10 per second held
            Assert.True(particles.isPlaying);
            Assert.Equal("Jetpack", audio.clip.name);
            Assert.True(audio.isPlaying);

            // Releasing Space stops the particles within one frame. 90 more frames are enough for
            // Matt to drop back to height 0 and the Grounded state.
            Engine.SetKey(KeyCode.Space, false);
            Engine.Frame();
            Assert.False(particles.isPlaying);
            Engine.Frames(90);
            Assert.Equal(0f, pwp.SpriteHeight);
            Assert.Equal(CSCharacterController.States.Grounded, matt.CharacterController.State);
        }

        [Fact]
        public void AttackShootsAPooledProjectileTowardTheMouseOncePerFireRateThenMattComesBackToIdle()
        {
            var matt = PlayAs(CharacterNames.Matt);
            var rb = matt.Parent.CSRigidbody;
            float x0 = rb.CurrentPosition.x;
            // The mouse is placed 3 units right of Matt, so the aim points straight right; the
            // weapon rotation angle of 0 below confirms this.
            Engine.SetMousePosition(Screen(rb.CurrentPosition + new Vector2(3f, 0f)));

            // After 3 frames of holding the button, one shot is out: exactly one active Projectile
            // exists (Single throws otherwise), and it is ahead of Matt's start x. Recoil has
            // pushed Matt to the left of that start.
            Engine.SetMouseButton(0, true);
            Engine.Frames(3);
            Assert.Equal(CharacterCombat.States.Attacking, matt.CharacterCombat.State);
            Assert.Equal(90f, matt.CharacterHealth.CurrentEnergy);
            var shot = Object.FindObjectsOfType<Projectile>().Single(p => p.gameObject.activeInHierarchy);
            Assert.True(shot.transform.position.x > x0);
            Assert.Equal(0f, matt.transform.Find("Combat/Weapon").GetComponent<PixelArtRotation.PixelRotation>().Angle);
            Assert.True(rb.CurrentPosition.x < x0);                              // recoil
            // While the button stays held, the second shot is not fired 8 frames in but is fired
            // 20 frames in, so the fire interval falls between the two. Each shot costs 10 energy:
            // 90 after the first, 80 after the second.
            Engine.Frames(5);
            Assert.Equal(90f, matt.CharacterHealth.CurrentEnergy);              // not before 1/fireRate
            Engine.Frames(12);
            Assert.Equal(80f, matt.CharacterHealth.CurrentEnergy, 0);           // held: once per 1/fireRate

            Assert.True(matt.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Shoot"));

            // After the button is released, 40 frames bring combat back to Idle and layer 0 of the
            // animator back to its Idle state.
            Engine.SetMouseButton(0, false);
            Engine.Frames(40);
            Assert.Equal(CharacterCombat.States.Idle, matt.CharacterCombat.State);
            Assert.True(matt.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
        }

        [Fact]
        public void HoldingAimShowsTheSpotlightTowardTheMouse()
        {
            Game();
            Map();
            var matt = Matt();
            var spot = matt.Parent.transform.Find("Spotlight");
            Engine.Frame();
            // The mouse sits at tile (3, 8), straight above Matt at (3, 3), so the aim direction
            // is world up.
            Engine.SetMousePosition(Screen(Cell(3, 8)));
            Assert.False(spot.GetComponent<SpriteRenderer>().enabled);

            // Holding the right button for 25 frames, longer than the 5-frame tap in the radar
            // test, enters Aiming instead of toggling the radar. The spotlight's local down axis
            // then points world up, and the weapon angle reads 90.
            Engine.SetMouseButton(1, true);
            Engine.Frames(25);
            Assert.Equal(CharacterCombat.States.Aiming, matt.CharacterCombat.State);
            Assert.True(spot.GetComponent<SpriteRenderer>().enabled);
            Assert.True(Vector3.Distance(Vector3.up, spot.rotation * Vector3.down) < 1e-4f);   // the cone points at the mouse
            Assert.Equal(90f, matt.transform.Find("Combat/Weapon").GetComponent<PixelArtRotation.PixelRotation>().Angle);

            // Releasing the button hides the spotlight again within 3 frames.
            Engine.SetMouseButton(1, false);
            Engine.Frames(3);
            Assert.False(spot.GetComponent<SpriteRenderer>().enabled);
        }

        [Fact]
        public void AShortAimTapTogglesTheRadarWhichMarksAndHomesOnTheNearestEnemy()
        {
            Game();
            Map();
            var matt = Matt();
            var radar = matt.transform.Find("Combat/Weapon/TargetRadar").GetComponent<TargetRadar>();
            // Spawns a TargetObject on the Enemy layer at tile (x, 3), sets the given tag and
            // activates it. It returns the target's ObjectWorldPosition for the identity checks.
            ObjectWorldPosition Target(string tag, int x)
            {
                var go = Tests.Enemies.World.Entity(tag, Cell(x, 3), TargetLayer, typeof(TargetObject));
                go.tag = tag;
                go.SetActive(true);
                return go.GetComponent<ObjectWorldPosition>();
            }
            // The untagged crate at column 4 is the closest to Matt at column 3, the near enemy is
            // at 6 and the far one at 8. The radar has to skip the crate and pick column 6.
            var crate = Target("Untagged", 4);
            var far = Target("Enemy", 8);
            var near = Target("Enemy", 6);
            Engine.Frames(2);

            Press(KeyCode.Mouse1, 5);                                            // shorter than 0.25 s
            // The tap turns the radar on and blocks energy recovery, so energy keeps falling below
            // 95 while the radar runs. The marker HUD is parented under the chosen target's sprite
            // transform.
            Assert.True(radar.Status);
            Assert.True(matt.CharacterHealth.EnergyRecoverProhibited);
            Assert.Same(near, radar.CurrentTarget.worldPosition);               // enemies first, then nearest
            Assert.NotNull(radar.CurrentTarget.hud);
            Assert.Same(near.SpriteTransform, radar.CurrentTarget.hud.transform.parent);
            Engine.Frames(30);
            Assert.True(matt.CharacterHealth.CurrentEnergy < 95f);

            Engine.SetMousePosition(Screen(Cell(3, 0)));                          // the mouse points away
            // A three-frame click fires one shot. The mouse is straight below Matt, yet the shot's
            // velocity points right, toward the enemy at column 6, and the animation's target is
            // that enemy's shadow.
            Engine.SetMouseButton(0, true);
            Engine.Frames(3);
            Engine.SetMouseButton(0, false);
            var shot = Object.FindObjectsOfType<Projectile>().Single(p => p.gameObject.activeInHierarchy);
            Assert.True(shot.GetComponent<CSRigidbody>().Velocity.x > 0f);     // homes on the target instead
            Assert.Same(near.ShadowTransform, matt.CharacterAnimation.myTarget);

            matt.CharacterHealth.UpdateEnergy(-100f);                           // exhaustion turns it off
            // Three frames after energy is emptied, the radar reports off and has cleared its
            // target.
            Engine.Frames(3);
            Assert.False(radar.Status);
            Assert.Null(radar.CurrentTarget);
        }
    }
}
