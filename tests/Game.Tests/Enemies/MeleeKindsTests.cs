/*
 * Checks two leaping melee behaviours and the camera shake that a melee attack clip's event
 * triggers. Leap builds an enemy with gravity and a melee weapon from MeleeTests, then starts the
 * attack at a player three tiles right. It returns once the enemy is airborne. The landing spot is
 * compared with the player or with the push distance.
 */
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class MeleeKindsTests : EngineTest
    {
        // Leaps with one behaviour (push 1, push time `time`) at a player standing three tiles right; `landed` when the attack ends.
        static (EnemyManager enemy, EnemyMelee melee, Transform player) Leap(EnemyMeleeBehaviour behaviour, float time, System.Action landed)
        {
            var enemy = EnemyTests.Enemy(World.Center(2, 2), 3f);
            // Gravity 1 gives the enemy a sprite height above zero while it is in the air, and
            // brings it back to zero on landing.
            enemy.GetComponent<CSRigidbody>().gravityScale = 1f;
            var melee = MeleeTests.Weapon(enemy, behaviour, 1f, time);
            var player = MeleeTests.Player(World.Center(5, 2)).transform;
            Engine.Frames(2);
            // Index 0 picks the only behaviour Weapon added to the melee.
            melee.ConfigureAttack(player, 0);
            // Then calls landed only after the Attack coroutine has run to its end.
            melee.StartCoroutine(MeleeTests.Then(melee.Attack(player, CSRigidbody.CollisionTypes.Everything, .1f), landed));
            Engine.Frames(10);
            Assert.True(enemy.ObjectWorldPosition.SpriteHeight > 0f); // in the air
            return (enemy, melee, player);
        }

        [Fact]
        public void TheParaboleDasherLeapsOntoThePlayerAndTheChaserLeapsItsPushDistanceAndEndsOnLanding()
        {
            EnemyTests.Level();
            bool done = false;
            var dash = Leap(ScriptableObject.CreateInstance<EnemyMeleeParaboleDasher>(), 3f, () => done = true);
            Engine.Frames(60);
            // The dasher, given a push time of 3, lands within .2 of the player at column 5.
            Assert.True(Vector2.Distance(dash.enemy.ObjectWorldPosition.CurrentPosition, dash.player.position) < .2f);
            Assert.Equal(0f, dash.enemy.ObjectWorldPosition.SpriteHeight);
            Engine.Frames(20);
            Assert.True(done);

            // The first enemy is destroyed before the chaser's enemy is built on the same tile.
            Object.Destroy(dash.enemy.gameObject);
            done = false;
            var chase = Leap(ScriptableObject.CreateInstance<EnemyMeleeParaboleChaser>(), .5f, () => done = true);
            Engine.Frames(60);
            // With push 1, the chaser lands one unit right of its start, checked to one decimal,
            // rather than on the player.
            Assert.Equal(World.Center(2, 2).x + 1f, chase.enemy.ObjectWorldPosition.CurrentPosition.x, 1);
            Assert.Equal(0f, chase.enemy.ObjectWorldPosition.SpriteHeight);
            Engine.Frames(20);
            Assert.True(done);
        }

        [Fact]
        public void TheShakeCameraClipEventShakesTheCameraOnlyWhenTheBehaviourAsksForIt()
        {
            EnemyTests.Level();
            var enemy = EnemyTests.Enemy(World.Center(2, 2), 3f);
            var smash = ScriptableObject.CreateInstance<EnemyMeleeSmasher>();
            // The behaviour's shakeCameraOnAttack flag is on, with a preset to shake with.
            Inspector.Set(smash, "shakeCameraOnAttack", true);
            Inspector.Set(smash, "shakePreset", ScriptableObject.CreateInstance<ShakePreset>());
            MeleeTests.Weapon(enemy, smash, 1f, .3f);
            var camera = Tests.Cutscenes.CutsceneBuild.MainCamera();
            camera.enabled = false; // only the shake moves it
            Engine.Frames(2);

            enemy.EnemyAnimation.Attack(); // the melee's attack: the attack clip's events, "Attack" at 0.05 s
            Engine.Frames(10);
            // Ten frames in, the clip has passed its Attack event but not Shake Camera, and the
            // camera has not moved.
            Assert.Equal(Vector2.zero, (Vector2)camera.transform.position);
            Engine.Frames(12); // "Shake Camera" at 0.25 s
            Assert.NotEqual(Vector2.zero, (Vector2)camera.transform.position);
        }
    }
}
