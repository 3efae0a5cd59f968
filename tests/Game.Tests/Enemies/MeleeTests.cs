/*
 * Builds an enemy's melee weapon and a player damage area that records hits, then tests a full
 * melee attack. The FSM's calls run in order: ConfigureAttack, PrepareAttack, then Attack. The
 * tests check the animator, the hitbox, the hits the player receives and the collision mask, which
 * Attack narrows and later restores. A second test checks a standalone damage area that deals
 * damage over time. Then lets a test see when each coroutine ends.
 */
using System.Collections;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Entity.Enemies;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class MeleeTests : EngineTest
    {
        /// <summary>
        /// Turns layer names into the bit mask the rigidbody's collisionLayer is compared with.
        /// </summary>
        static int Mask(params string[] layers) { return LayerMask.GetMask(layers); }

        // The enemy's "Combat/MeleeWeapon": a trigger hitbox with its area and one behaviour asset;
        // its animator controller: Prepare (tagged Preparation) while "Attacking", Attack (tagged Attack) on the
        // "Attack" trigger from any state, whose clip tells of the strike and of the camera shake, then Recover
        // (tagged Recuperation) at its end or on "Interrupt Attack", back to Idle at Recover's end.
        internal static EnemyMelee Weapon(EnemyManager enemy, EnemyMeleeBehaviour behaviour, float push, float time)
        {
            var attack = new AnimationClip { name = "Attack", length = .4f };
            attack.AddEvent(new AnimationEvent { functionName = "MeaningfulEvent", stringParameter = "Attack", time = .05f });
            attack.AddEvent(new AnimationEvent { functionName = "MeaningfulEvent", stringParameter = "Shake Camera", time = .25f });
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            // Prepare has no clip; Attack's and Recover's clips end their states through the exit
            // transitions.
            controller.AddState("Prepare", null, "Preparation");
            controller.AddState("Attack", attack, "Attack");
            controller.AddState("Recover", new AnimationClip { name = "Recover", length = .2f }, "Recuperation");
            controller.AddTransition("Idle", "Prepare", "Attacking", true);
            controller.AddTransition(null, "Attack", "Attack", true);
            // At the end of its .4 s clip, Attack moves on to Recover; Interrupt Attack can move
            // on sooner.
            controller.AddExitTransition("Attack", "Recover");
            controller.AddTransition("Attack", "Recover", "Interrupt Attack", true);
            controller.AddExitTransition("Recover", "Idle");
            enemy.EnemyAnimation.Animator.runtimeAnimatorController = controller;
            // The enemy's usual mask, which Attack narrows and later restores.
            enemy.GetComponent<CSRigidbody>().collisionLayer = Mask("Wall", "Enemy", "EnemyWall");
            // The weapon sits under the enemy's Combat child and is built inactive.
            var weapon = World.Off("MeleeWeapon", World.Part<Transform>(enemy.transform, "Combat"));
            var box = weapon.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            var melee = weapon.AddComponent<EnemyMelee>();
            // One area direction: a .4 × .4 box offset .3 to the right, which ConfigureAttack
            // gives the trigger box.
            melee.hitboxOptions = new HitboxOptions { shape = box, areaDirections = new[] { new HitboxOptions.AreaParameters { offset = new Vector2(.3f, 0f), size = new Vector2(.4f, .4f) } } };
            // Push and push time come from the caller and reach the behaviour through its attack
            // options.
            behaviour.attackInfo = new AttackInfo(null, 1f) { AttackOptions = new AttackOptions { horizontalPushForce = push, horizontalPushTime = time } };
            melee.meleeBehaviourType.Add(behaviour);
            weapon.SetActive(true);
            return melee;
        }

        /// <summary>
        /// A .3 box tagged Player and named DamageArea, whose HitRecorder keeps every AttackInfo
        /// sent to it.
        /// </summary>
        internal static HitRecorder Player(Vector2 at)
        {
            var go = new GameObject("DamageArea");
            go.tag = "Player";
            go.transform.position = at;
            go.AddComponent<BoxCollider2D>().size = new Vector2(.3f, .3f);
            return go.AddComponent<HitRecorder>();
        }

        /// <summary>
        /// Yielding the inner routine runs it to completion before end is called, so end marks when
        /// the routine finished.
        /// </summary>
        internal static IEnumerator Then(IEnumerator routine, System.Action end) { yield return routine; end(); }

        [Fact]
        public void AMeleeEnemyPreparesLungesAtThePlayerHitsItThenRecoversItsCollisions()
        {
            EnemyTests.Level();
            var enemy = EnemyTests.Enemy(World.Center(2, 2), 3f);
            var melee = Weapon(enemy, ScriptableObject.CreateInstance<EnemyMeleeSimple>(), 1f, .3f);
            var player = Player(World.Center(4, 2));
            Engine.Frames(2);
            var box = melee.GetComponent<BoxCollider2D>();
            var body = enemy.GetComponent<CSRigidbody>();
            var animator = enemy.EnemyAnimation.Animator;

            // The FSM graph's calls.
            melee.ConfigureAttack(player.transform, 0);
            // ConfigureAttack has sized the trigger box from the area direction.
            Assert.Equal(new Vector2(.4f, .4f), box.size);
            int step = 0;
            // Starting PrepareAttack sets Attacking at once, which moves the animator from Idle to
            // Prepare.
            melee.StartCoroutine(Then(melee.PrepareAttack(player.transform, .5f), () => step = 1));
            Assert.True(animator.GetBool("Attacking"));
            Engine.Frames(70); // Prepare's 1 s
            Assert.Equal(1, step);

            melee.StartCoroutine(Then(melee.Attack(player.transform, CSRigidbody.CollisionTypes.Everything, .1f), () => step = 2));
            Engine.Frame();
            // While striking, the enemy collides only with walls, so it can lunge past other
            // enemies.
            Assert.Equal(Mask("Wall"), body.collisionLayer.value);
            Engine.Frames(30);
            // The strike lands exactly once, pointing right, towards the player at column 4.
            Assert.Single(player.hits);
            Assert.True(player.hits[0].AttackDirection.x > 0f);
            // The player is hit while the attack is still running, so step stays 1.
            Assert.Equal(1, step);
            Engine.Frames(20); // the attack clip ends, then Recover's
            Assert.Equal(2, step);
            Assert.False(animator.GetBool("Attacking"));
            // Once Attack ends, Attacking is cleared and the enemy's full mask is back.
            Assert.Equal(Mask("Wall", "Enemy", "EnemyWall"), body.collisionLayer.value);
            // A push of 1 has moved the enemy more than .9 to the right of where it started.
            Assert.True(enemy.ObjectWorldPosition.CurrentPosition.x > World.Center(2, 2).x + .9f);

            melee.StartCoroutine(melee.Attack(player.transform, CSRigidbody.CollisionTypes.Everything, .1f));
            Engine.Frame();
            // The hit arrives one frame into the strike, and the mask returns at once instead of
            // when the attack ends.
            EnemyTests.Hit(enemy, 1f); // a hit mid-strike cuts the attack short
            Assert.Equal(Mask("Wall", "Enemy", "EnemyWall"), body.collisionLayer.value);
        }

        [Fact]
        public void ADamageAreaHitsWhatEntersAndAgainEachPeriodSkipsIgnoredTagsAndCanGoOffOnHit()
        {
            World.Playing();
            World.Map(10, 4);
            var hazard = World.Entity("Spikes", World.Center(3, 1));
            var area = World.Off("DamageArea", hazard.transform);
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            var damage = area.AddComponent<MeleeDamage>();
            // stayDOT .5 is the period between repeat hits on a target that stays in the area.
            Inspector.Set(damage, "stayDOT", .5f);
            Inspector.Set(damage, "ignoreTags", "Enemy");
            Inspector.Set(damage, "attackInfo", new AttackInfo(null, 1f));
            area.SetActive(true);
            hazard.SetActive(true);
            // A recorder tagged Enemy stands in the area for 40 frames and, being ignored,
            // receives nothing.
            var enemy = Player(World.Center(3, 1));
            enemy.tag = "Enemy";
            Engine.Frames(40);
            Assert.Empty(enemy.hits);
            Object.Destroy(enemy.gameObject);
            var player = Player(World.Center(3, 1) + new Vector2(.3f, 0f));
            Engine.Frames(70);
            Assert.Equal(2, player.hits.Count); // on entry, then after a period of its own (the ignored enemy's stay counts for nothing)
            Assert.True(player.hits[0].AttackDirection.x > 0f);
            // Each hit carries its own AttackID.
            Assert.NotEqual(player.hits[0].AttackID, player.hits[1].AttackID);

            Inspector.Set(damage, "disableOnHit", true);
            // The player leaves and re-enters so the area sees a fresh entry after disableOnHit is
            // set, and switches itself off on that hit.
            player.transform.position = World.Center(8, 1);
            Engine.Frames(2);
            player.transform.position = World.Center(3, 1);
            Engine.Frames(2);
            Assert.False(area.activeSelf);
        }
    }
}
