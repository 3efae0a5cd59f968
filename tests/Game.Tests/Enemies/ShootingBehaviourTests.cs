/*
 * Tests that each enemy shooting behaviour spawns its projectiles only once the Shoot clip's event
 * fires, and sends them the expected way. Gun builds the enemy's ranged weapon with one behaviour
 * and one fire point, and gives the animator World's shooter controller, whose Shoot clip fires
 * its event at 0.2 s. AimAndShoot then starts Aim and Shoot in the order the FSM graph uses. Live
 * counts only objects active in the hierarchy, so inactive templates and projectiles that have
 * finished don't count. Several enemies are built one after another in the same level within a
 * test.
 */
using System.Linq;
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class ShootingBehaviourTests : EngineTest
    {
        // The enemy's "Combat/RangedWeapon" with its fire point placed where the prefab holds it; its shooter's controller.
        static EnemyShooting Gun(EnemyManager enemy, EnemyShootingBehaviour behaviour, Vector2 firePoint)
        {
            // The controller goes on before the weapon wakes, so the Shoot clip and its event are
            // in place when EnemyShooting starts.
            enemy.EnemyAnimation.Animator.runtimeAnimatorController = World.ShooterController();
            // The weapon is built inactive, so its fire point, behaviour list and flag are all set
            // by the time SetActive(true) wakes EnemyShooting.
            var weapon = World.Off("RangedWeapon", World.Part<Transform>(enemy.transform, "Combat"));
            var fire = World.Part<Transform>(weapon.transform, "FirePoint");
            // A positive x puts the fire point on the right; after aiming left, the bomber case
            // asserts this x has turned negative.
            fire.localPosition = firePoint;
            var shooting = weapon.AddComponent<EnemyShooting>();
            shooting.ignoreAnimation = true;
            // The single entry ties the behaviour to this FirePoint transform, where the
            // projectiles start.
            shooting.shootBehaviours = new System.Collections.Generic.List<ShootBehaviour> { new ShootBehaviour { behaviour = behaviour, firePoint = fire } };
            weapon.SetActive(true);
            return shooting;
        }

        /// <summary>
        /// Filtering on activeInHierarchy leaves out prefab templates and shots that have already
        /// deactivated.
        /// </summary>
        static T[] Live<T>() where T : Component { return Object.FindObjectsOfType<T>().Where(c => c.gameObject.activeInHierarchy).ToArray(); }

        // The FSM graph's calls: Aim, then Shoot.
        static void AimAndShoot(EnemyShooting shooting, Transform target)
        {
            // Aim runs for one frame before Shoot starts. The five frames after Shoot stop short
            // of the clip event, so callers can assert that nothing has fired yet.
            shooting.StartCoroutine(shooting.Aim(target, 0f));
            Engine.Frame();
            shooting.StartCoroutine(shooting.Shoot());
            Engine.Frames(5);
        }

        [Fact]
        public void BomberRocketAndLaberynthShootersFireOnTheClipEvent()
        {
            EnemyTests.Level();
            // The enemy stands at tile (5,3), which is (3.52, 2.24). The target at tile (2,3) is
            // 1.92 to its left, so the enemy faces left.
            var enemy = EnemyTests.Enemy(World.Center(5, 3), 3f);
            var bomber = ScriptableObject.CreateInstance<EnemyShootingBehaviourBomber>();
            bomber.projectilePrefab = ProjectileTests.Prefab<ParaboleProjectile>(0, 1f);
            bomber.projectileSpeed = 3f;
            Inspector.Set(bomber, "paraboleMode", 1f);
            var shooting = Gun(enemy, bomber, new Vector2(.3f, .2f));
            var target = AIVariantTests.Point(World.Center(2, 3));
            // One frame lets the enemy and the weapon wake before the aim starts.
            Engine.Frame();

            AimAndShoot(shooting, target);
            Assert.True(shooting.transform.Find("FirePoint").localPosition.x < 0f); // turned to the side it faces
            Assert.Empty(Live<ParaboleProjectile>());
            Engine.Frames(10); // the Shoot clip's event at 0.2 s
            var ball = Live<ParaboleProjectile>().Single();
            // After landing, the ball has deactivated within .3 of the target.
            Engine.Frames(120);
            Assert.False(ball.gameObject.activeSelf);
            Assert.True(Vector2.Distance(ball.ObjectWorldPosition.CurrentPosition, target.position) < .3f);

            var rocket = ScriptableObject.CreateInstance<EnemyShootingBehaviourRocket>();
            rocket.projectilePrefab = ProjectileTests.Prefab<RocketProjectile>(0);
            rocket.projectilePrefab.name = "Rocket"; // pools are found by the prefab's name
            rocket.projectilePrefab.GetComponent<RocketProjectile>().autoDisableTime = 0f;
            // The rocket checks, within .5, that it ended near the target; this distance is set to
            // .3.
            Inspector.Set(rocket.projectilePrefab.GetComponent<RocketProjectile>(), "distanceToTarget", .3f);
            rocket.projectileSpeed = 2f;
            // The second enemy stands on the same tile and fires at the same target. The first
            // enemy stays in the scene.
            shooting = Gun(EnemyTests.Enemy(World.Center(5, 3), 3f), rocket, new Vector2(.3f, .2f));
            enemy = shooting.GetComponentInParent<EnemyManager>();
            Engine.Frame();
            AimAndShoot(shooting, target);
            Assert.Empty(Live<RocketProjectile>());
            Engine.Frames(12);
            var fired = Live<RocketProjectile>().Single();
            Assert.True(fired.GetComponent<CSRigidbody>().Velocity.x < -1f); // toward the side the enemy faces
            // This loops up to 300 frames and stops as soon as the rocket deactivates. A rocket
            // that never blows up ends the loop and then fails the distance check.
            for (int i = 0; i < 300 && fired.gameObject.activeSelf; i++) Engine.Frame();
            Assert.True(Vector2.Distance(fired.transform.position, target.position) < .5f);

            var laberynth = ScriptableObject.CreateInstance<LibrarianLaberynthShootingBehaviour>();
            laberynth.projectilePrefab = EnemyTests.ProjectilePrefab();
            laberynth.projectileSpeed = 2f;
            laberynth.bullets = 3;
            laberynth.firePoints = 3;
            laberynth.distanceBetweenBullets = .4f;
            // The enemy at tile (5,1) aims at tile (5,5), straight above it. So each bullet's
            // velocity is (0, 2): speed 2 straight up.
            enemy = EnemyTests.Enemy(World.Center(5, 1), 3f);
            shooting = Gun(enemy, laberynth, Vector2.zero);
            Engine.Frame();
            AimAndShoot(shooting, AIVariantTests.Point(World.Center(5, 5)));
            Assert.Empty(Live<Projectile>());
            Engine.Frames(10);
            var bullets = Live<Projectile>().OrderBy(p => p.transform.position.x).ToArray();
            Assert.Equal(3, bullets.Length);
            Assert.All(bullets, b => Assert.Equal(new Vector2(0f, 2f), b.GetComponent<CSRigidbody>().Velocity));
            // Sorted by x, neighbouring bullets sit distanceBetweenBullets (.4) apart, checked to
            // 2 decimals.
            Assert.Equal(.4f, bullets[1].transform.position.x - bullets[0].transform.position.x, 2);
        }

        [Fact]
        public void DirectionShooterFiresItsSetWayAndDropperRainsBombsAroundTheTarget()
        {
            EnemyTests.Level();
            var enemy = EnemyTests.Enemy(World.Center(5, 3), 3f);
            var direction = ScriptableObject.CreateInstance<EnemyShootingBehaviourDirection>();
            direction.projectilePrefab = EnemyTests.ProjectilePrefab();
            direction.projectileSpeed = 2f;
            // The target lies to the right, but the shot must go down. The velocity (0, -2) is
            // attackDirection times projectileSpeed.
            direction.attackDirection = Vector2.down;
            var shooting = Gun(enemy, direction, Vector2.zero);
            Engine.Frame();
            AimAndShoot(shooting, AIVariantTests.Point(World.Center(8, 3)));
            // This shot is looked for straight after AimAndShoot's frames, with no extra frames
            // added.
            Assert.Equal(new Vector2(0f, -2f), Live<Projectile>().Single().GetComponent<CSRigidbody>().Velocity);

            var dropper = ScriptableObject.CreateInstance<EnemyShootingBehaviourDropper>();
            var bomb = World.Entity("Bomb", Vector2.zero, 0, typeof(DroppableProjectile));
            // The bomb template is an inactive entity carrying a DroppableProjectile that has an
            // attack of 1.
            bomb.GetComponent<DroppableProjectile>().attackInfo = new CrossingSouls.Combat.AttackInfo(null, 1f);
            dropper.projectilePrefab = bomb;
            dropper.minRange = .5f;
            dropper.maxRange = 1f;
            dropper.projectilesNumber = 3;
            dropper.timeBetweenProjectiles = .5f;
            dropper.distanceBetweenProjectiles = .3f;
            // The enemy at tile (2,2) bombs a target at tile (6,3).
            shooting = Gun(EnemyTests.Enemy(World.Center(2, 2), 3f), dropper, Vector2.zero);
            var target = AIVariantTests.Point(World.Center(6, 3));
            Engine.Frame();
            AimAndShoot(shooting, target);
            // Only the first of the three bombs is out at this point; the others follow
            // timeBetweenProjectiles (.5) apart.
            Assert.Single(Live<DroppableProjectile>());
            Engine.Frames(70);
            var bombs = Live<DroppableProjectile>();
            Assert.Equal(3, bombs.Length);
            // Every bomb lands within minRange .5 to maxRange 1 of the target, with .05 of slack
            // on each side.
            Assert.All(bombs, b => Assert.InRange(Vector2.Distance(b.ObjectWorldPosition.CurrentPosition, target.position), .45f, 1.05f));
        }
    }
}
