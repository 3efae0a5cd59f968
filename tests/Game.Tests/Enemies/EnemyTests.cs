/*
 * Builds the enemy test scene: a playing game in the Living realm, a map and the HUD with its
 * enemy health bar. It also builds an enemy object hierarchy with its FSM, and a hit as a player's
 * weapon sends it. The other enemy test classes reuse these builders. The tests here drive enemies
 * through those hits and through game-state broadcasts. They also check the circle shooter's ring
 * and the radar's turning and spotting. Private fields and methods are reached by reflection.
 */
using System.Reflection;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Entity;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.HUD;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class EnemyTests : EngineTest
    {
        /// <summary>
        /// Binding flags for the private instance fields and methods the helpers reach by
        /// reflection.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        // The scene's part: the game playing in the Living realm, the host's HUD with its enemy health bar.
        internal static EnemyHealth Level()
        {
            var gm = World.Playing();
            var realm = new GameObject("RealmManager").AddComponent<RealmManager>();
            realm.transform.SetParent(gm.transform);
            // The realm manager is made outside GameManager, so it is written into GameManager's
            // private field by hand.
            typeof(GameManager).GetField("_realmManager", Private).SetValue(gm, realm);
            World.Map(10, 6);
            Boot.Prepare();
            // Tests read the health bar returned here to check what the HUD shows after a hit.
            return HUDController.EnemyHealth;
        }

        // An enemy prefab's hierarchy as the level holds it, with its FSM graph and blackboard.
        internal static EnemyManager Enemy(Vector2 at, float health, System.Type extra = null, System.Type damage = null, System.Action<GameObject> parts = null)
        {
            // The damage component defaults to EnemyDamage; a caller may pass another type for it.
            var go = World.Entity("Skeleton", at, LayerMask.NameToLayer("Enemy"), typeof(Animator), typeof(EnemyRealm),
                typeof(EnemyController), typeof(EnemyAnimation), typeof(EnemyAudio), typeof(EnemyFXs), typeof(Blackboard),
                typeof(FSMOwner), typeof(EnemyManager), damage ?? typeof(EnemyDamage));
            if (extra != null) go.AddComponent(extra);
            go.tag = "Enemy";
            // The SFX and DamageArea children are found by these names elsewhere, such as the
            // audio sources in EnemyPartsTests.
            var sfx = new GameObject("SFX");
            sfx.transform.SetParent(go.transform, false);
            sfx.AddComponent<AudioSource>();
            var area = new GameObject("DamageArea");
            // The damage area sits on its own layer with a .4 × .6 box, and Hit sends its messages
            // from here.
            area.layer = LayerMask.NameToLayer("DamageArea");
            area.transform.SetParent(go.transform, false);
            area.AddComponent<AudioSource>();
            area.AddComponent<BoxCollider2D>().size = new Vector2(.4f, .6f);
            // EnemyFXs gets an empty array of hit effects, so a hit spawns none.
            typeof(EnemyFXs).GetField("hitEffectPrefabs", Private).SetValue(go.GetComponent<EnemyFXs>(), new GameObject[0]);
            var bb = go.GetComponent<Blackboard>();
            // The blackboard's Health gives the starting CurrentHealth: with 3, a 1-damage hit
            // leaves 2.
            bb.AddVariable("Health", health);
            bb.AddVariable("Enemy Name", "Skeleton");
            var fsm = (FSM)go.GetComponent<FSMOwner>().graph;
            // The FSM needs a prime node to start from; Idle is it, with Attack as a second state.
            fsm.primeNode = fsm.AddNode<FSMState>("Idle");
            fsm.AddNode<FSMState>("Attack");
            // Callers' extra setup runs while the object is still inactive; SetActive afterwards
            // starts every component with it in place.
            if (parts != null) parts(go);
            go.SetActive(true);
            return go.GetComponent<EnemyManager>();
        }

        // A player's hit reaching the enemy's damage area, as the player's weapon sends it.
        internal static AttackInfo Hit(EnemyManager enemy, float damage)
        {
            // The player is placed one unit left of the enemy, and the attack points right, from
            // the player towards the enemy.
            var player = World.Entity("Player", enemy.ObjectWorldPosition.CurrentPosition - Vector2.right, 0);
            player.SetActive(true);
            var hit = new AttackInfo(player.GetComponent<ObjectWorldPosition>(), damage) { AttackDirection = Vector2.right };
            // Sent from the DamageArea child upwards, the message reaches TakeDamage on the
            // components of the enemy's root.
            enemy.DamageArea.SendMessageUpwards("TakeDamage", hit);
            return hit;
        }

        [Fact]
        public void AHitEnemyPausesItsAIAndResumesItThenDiesOnTheLastHitAndFadesOut()
        {
            var bar = Level();
            var enemy = Enemy(World.Center(4, 2), 3f);
            Engine.Frames(2);
            Assert.True(enemy.AI.isRunning);
            int killed = 0;
            enemy.OnEnemyKilled += e => killed++;

            // 1 damage on 3 leaves 2, which the HUD bar also shows; the hit pauses the AI.
            Hit(enemy, 1f);
            Assert.Equal(2f, enemy.EnemyDamage.CurrentHealth);
            Assert.False(enemy.AI.isRunning);
            Assert.Equal(2f, bar.health.value);
            // Three frames are enough for the paused AI to run again.
            Engine.Frames(3);
            Assert.True(enemy.AI.isRunning);

            // 5 damage on 2 health asserts 0, not −3: health does not go below zero.
            Hit(enemy, 5f);
            Assert.Equal(0f, enemy.EnemyDamage.CurrentHealth);
            Assert.Equal(1, killed);
            Assert.True(enemy.enemyKilled);
            Assert.True(enemy.EnemyAnimation.Animator.GetBool("Dead"));
            Assert.False(enemy.Collider.enabled);
            Engine.Frames(5);
            Assert.False(enemy.AI.isRunning); // a dead enemy's AI stays off
            // A hit after death leaves the kill count at 1, so OnEnemyKilled is raised once.
            Hit(enemy, 1f);
            Assert.Equal(1, killed);

            // Nine seconds' worth of frames (60 × 9 = 540) cover the fade-out, after which the
            // object is inactive.
            Engine.Frames(60 * 9);
            Assert.False(enemy.gameObject.activeSelf);
        }
    

        [Fact]
        public void TheGameStateTurnsEnemyAIOffAndOnButNotForADeadEnemy()
        {
            Level();
            var enemy = Enemy(World.Center(4, 2), 3f);
            var dead = Enemy(World.Center(6, 2), 1f);
            Engine.Frames(2);
            // The second enemy has 1 health, so this one hit kills it before the state changes.
            Hit(dead, 1f);

            // The game's state machine changing state: its broadcast (the states' own enter/exit are not under test).
            var changed = typeof(GameManager).GetMethod("StateChanged", Private);
            System.Action<GameManager.States> ChangeState = st => changed.Invoke(GameManager.Instance, new object[] { st });
            // A cutscene turns the AI off but keeps the collider on; GameOver later turns both
            // off.
            ChangeState(GameManager.States.InGameCutscene);
            Assert.False(enemy.AI.isRunning);
            Assert.True(enemy.Collider.enabled);
            ChangeState(GameManager.States.Playing);
            Assert.True(enemy.AI.isRunning);
            // Returning to Playing restarts only living enemies; the dead one's AI stays off.
            Assert.False(dead.AI.isRunning);
            ChangeState(GameManager.States.GameOver);
            Assert.False(enemy.AI.isRunning);
            Assert.False(enemy.Collider.enabled);
        }
    

        internal static GameObject ProjectilePrefab()
        {
            var go = World.Entity("Bullet", Vector2.zero, 0, typeof(Projectile), typeof(DisableGameObjectAfterSeconds));
            // The bullet switches itself off after 5 seconds once that component is enabled, which
            // Shoot does.
            go.GetComponent<DisableGameObjectAfterSeconds>().seconds = 5f;
            go.GetComponent<Projectile>().autoDisableTime = 0f;
            // ignoreTags is private, so reflection sets it to an empty string.
            typeof(Projectile).GetField("ignoreTags", Private).SetValue(go.GetComponent<Projectile>(), "");
            return go;
        }

        // The enemy's "Combat/RangedWeapon" with one shooting behaviour asset.
        internal static EnemyShooting RangedWeapon(EnemyManager enemy, EnemyShootingBehaviour behaviour)
        {
            var combat = new GameObject("Combat");
            combat.transform.SetParent(enemy.transform, false);
            var weapon = new GameObject("RangedWeapon");
            // The weapon stays inactive while it is assembled and is activated only after its
            // behaviours and fire point are set.
            weapon.SetActive(false);
            weapon.transform.SetParent(combat.transform, false);
            var fire = new GameObject("FirePoint");
            fire.transform.SetParent(weapon.transform, false);
            var shooting = weapon.AddComponent<EnemyShooting>();
            // The weapon shoots without waiting on animation, since this enemy's animator has no
            // shooting states.
            shooting.ignoreAnimation = true;
            shooting.shootBehaviours = new System.Collections.Generic.List<ShootBehaviour> { new ShootBehaviour { behaviour = behaviour, firePoint = fire.transform } };
            weapon.SetActive(true);
            return shooting;
        }

        [Fact]
        public void TheCircleShooterParksItsRingWhileAimingAndReleasesItWhenItShoots()
        {
            Level();
            var enemy = Enemy(World.Center(5, 3), 3f);
            var circle = ScriptableObject.CreateInstance<EnemyShootingBehaviourCircle>();
            circle.projectilePrefab = ProjectilePrefab();
            circle.projectileSpeed = 2f;
            // Four bullets 90° apart make a full 360° ring.
            typeof(EnemyShootingBehaviourCircle).GetField("bulletNum", Private).SetValue(circle, 4);
            typeof(EnemyShootingBehaviourCircle).GetField("gapAngle", Private).SetValue(circle, 90f);
            var shooting = RangedWeapon(enemy, circle);
            var target = new GameObject("Target").transform;
            target.position = World.Center(8, 3);
            Engine.Frame();

            // The FSM graph's calls: Aim, then Shoot.
            shooting.StartCoroutine(shooting.Aim(target, .2f));
            Engine.Frames(30);
            var bullets = Object.FindObjectsOfType<Projectile>();
            Assert.Equal(4, bullets.Length);
            Assert.All(bullets, b => Assert.Equal(Vector2.zero, b.GetComponent<CSRigidbody>().Velocity));

            // Shoot releases every parked bullet at projectileSpeed 2 and enables its disable
            // timer.
            shooting.StartCoroutine(shooting.Shoot());
            Engine.Frame();
            Assert.All(bullets, b => Assert.Equal(2f, b.GetComponent<CSRigidbody>().Velocity.magnitude, 3));
            Assert.All(bullets, b => Assert.True(b.GetComponent<DisableGameObjectAfterSeconds>().enabled));
        }
    

        [Fact]
        public void TheRadarTurnsTheWayItIsSetAndSpotsThePlayerInItsCone()
        {
            Level();
            var enemy = Enemy(World.Center(5, 3), 3f);
            // The radar reports by writing PlayerSpotted on the enemy's blackboard, so the
            // variable must exist first.
            enemy.GetComponent<Blackboard>().AddVariable("PlayerSpotted", false);
            var hero = Tests.World.WorldKit.MakeHero(World.Center(8, 3));
            var go = new GameObject("Radar");
            go.SetActive(false);
            go.transform.SetParent(enemy.transform, false);
            go.AddComponent<SpriteRenderer>();
            var radar = go.AddComponent<EnemyCircleRadar>();
            // Speed 90 with inverse set turns the radar the negative way, as the signed angle
            // below shows.
            Tests.World.WorldKit.Set(radar, "speed", 90f);
            Tests.World.WorldKit.Set(radar, "inverse", true);
            Tests.World.WorldKit.Set(radar, "tk2dLayer", "Wall");
            go.SetActive(true);
            Engine.Frame();

            float before = go.transform.eulerAngles.z;
            Engine.Frame();
            // DeltaAngle gives the signed shortest difference, so a wrap from 0° to 359° reads as
            // −1°, not +359°.
            float turned = Mathf.DeltaAngle(before, go.transform.eulerAngles.z);
            Assert.True(turned < 0f, "turned " + turned);
            Assert.False(enemy.AI.blackboard.GetValue<bool>("PlayerSpotted"));

            // The hero is put .2 straight above the enemy, inside the cone's reach.
            hero.transform.position = enemy.ObjectWorldPosition.CurrentPosition + new Vector2(0f, .2f);
            Engine.Frames(260);
            Assert.True(enemy.AI.blackboard.GetValue<bool>("PlayerSpotted"));
            // After 260 frames the radar has spotted the hero and points at 90°, straight up
            // towards it, to one decimal.
            Assert.Equal(90f, go.transform.eulerAngles.z, 1);
        }
    }
}
