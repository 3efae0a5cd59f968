/*
 * Builds bare entities and checks three parts of their look: the sprite's x scale following
 * horizontal movement, dust effects taken from the prefab pool by animation events, and an enemy
 * shooter that holds its shot until its clip's event. Entity returns an inactive object, so a test
 * can add effects and an animator before activation wakes them. Pooled lists a pool's children by
 * their path under PrefabPoolingManager, so a test can see which pooled copies became active.
 */
using System.Linq;
using CrossingSouls;
using CrossingSouls.Entity;
using CrossingSouls.Entity.Enemies;
using Tests.Enemies;
using EnemyWorld = Tests.Enemies.World;
using UnityEngine;
using Xunit;

namespace Tests.Look
{
    /// <summary>An entity turning to where it goes, raising dust from its clips' events, and telling of a clip's key moment.</summary>
    public class EntityLookTests : EngineTest
    {
        // An entity prefab: controller, animation, world position with "Shadow" and "Sprite", effects on child "FXs".
        internal static GameObject Entity(string name, Vector2 at, float spriteScaleX = 1f)
        {
            var go = new GameObject(name);
            // The object stays inactive so callers can add children and components before
            // activation.
            go.SetActive(false);
            go.transform.position = at;
            new GameObject("Shadow").transform.SetParent(go.transform, false);
            var sprite = new GameObject("Sprite");
            sprite.transform.SetParent(go.transform, false);
            sprite.AddComponent<SpriteRenderer>();
            // A scale of -1 places the sprite mirrored, and EntityAnimation reads that as facing
            // left from the start.
            sprite.transform.localScale = new Vector3(spriteScaleX, 1f, 1f);
            go.AddComponent<ObjectWorldPosition>();
            go.AddComponent<EntityController>();
            go.AddComponent<EntityAnimation>();
            return go;
        }

        static float ScaleX(GameObject go) { return go.transform.Find("Sprite").localScale.x; }

        [Fact]
        public void TheSpriteFacesTheWayTheEntityLastMovedUnlessItMayNotFlip()
        {
            var kid = Entity("Kid", Vector2.zero);
            var flipped = Entity("Flipped", Vector2.one, -1f); // placed facing left in the scene
            kid.SetActive(true);
            flipped.SetActive(true);
            var move = kid.GetComponent<EntityController>();
            Engine.Frame();
            // With the default scale of 1, the new entity faces right. The mirrored one reports
            // isFacingLeft.
            Assert.Equal(1f, ScaleX(kid));
            Assert.True(flipped.GetComponent<EntityAnimation>().isFacingLeft);

            // A velocity of (-2, 0.5) has a negative x, so the sprite turns to scale -1.
            move.Velocity = new Vector2(-2f, 0.5f);
            Engine.Frame();
            Assert.Equal(-1f, ScaleX(kid));
            move.Velocity = Vector2.zero; // stops: keeps facing left
            Engine.Frame();
            Assert.Equal(-1f, ScaleX(kid));
            // Straight up has no horizontal part, so the last facing, left, is kept.
            move.Velocity = Vector2.up; // straight up: no turn
            Engine.Frame();
            Assert.Equal(-1f, ScaleX(kid));
            move.Velocity = Vector2.right;
            Engine.Frame();
            Assert.Equal(1f, ScaleX(kid));

            // With canFlip off, a move to the left leaves the scale at 1.
            kid.GetComponent<EntityAnimation>().canFlip = false;
            move.Velocity = Vector2.left;
            Engine.Frame();
            Assert.Equal(1f, ScaleX(kid));

            // The entity placed facing left turns right when it moves right, so its starting
            // facing is not fixed.
            flipped.GetComponent<EntityController>().Velocity = Vector2.right;
            Engine.Frame();
            Assert.Equal(1f, ScaleX(flipped));
        }

        [Fact]
        public void ClipEventsRaiseDustFromThePoolAtTheShadowOnlyWhenTheirClipWeighsMoreThanHalf()
        {
            var walkDust = new GameObject("WalkDust");
            walkDust.SetActive(false);
            // The walking dust has a Shadow child and a world position, so a copy can take the
            // entity's shadow level. The landing dust has neither.
            new GameObject("Shadow").transform.SetParent(walkDust.transform, false);
            walkDust.AddComponent<ObjectWorldPosition>();
            var landDust = new GameObject("LandDust");
            landDust.SetActive(false);
            var kid = Entity("Kid", new Vector2(3f, 2f));
            // Shadow level 2 is set on the entity so that the puff's copy of it can be checked
            // below.
            kid.GetComponent<ObjectWorldPosition>().ShadowLevel = 2;
            var fxs = new GameObject("FXs");
            fxs.transform.SetParent(kid.transform, false);
            var fx = fxs.AddComponent<EntityFXs>();
            Inspector.Set(fx, "walkingDustPrefab", walkDust);
            Inspector.Set(fx, "landingDustPrefab", landDust);
            // Its controller plays the Walk loop, whose clip raises the walking dust at 0.2 s.
            var walk = new AnimationClip { name = "Walk", length = .4f, isLooping = true };
            walk.AddEvent(new AnimationEvent { functionName = "RaiseWalkingDust", time = .2f });
            var land = new AnimationClip { name = "Land", length = .2f };
            land.AddEvent(new AnimationEvent { functionName = "RaiseLandingDust" });
            var controller = new RuntimeAnimatorController();
            controller.AddState("Walk", walk);
            controller.AddState("Land", land);
            // The animator is added last, just before activation, with both clips as states.
            kid.AddComponent<Animator>().runtimeAnimatorController = controller;
            kid.SetActive(true);
            Engine.Frame();
            GameObject[] walkPool = Pooled("WalkDust");
            Assert.Equal(3, walkPool.Length); // pre-pooled on Awake
            var anim = kid.GetComponent<EntityAnimation>();

            // The receiver's own filter: the walk clip's event from a blend weighing 0.3 raises no dust.
            anim.RaiseWalkingDust(new AnimationEvent { animatorClipInfo = new AnimatorClipInfo(walk, 0.3f) });
            Assert.DoesNotContain(walkPool, d => d.activeSelf);
            // Over these frames the Walk loop, at full weight, reaches its event at 0.2 s, and
            // exactly one pooled copy turns active.
            Engine.Frames(12); // the animator sends it at 0.2 s, its clip playing alone
            GameObject puff = walkPool.Single(d => d.activeSelf);
            // The puff appears at the entity's position (3, 2) and carries its shadow level 2.
            Assert.Equal(new Vector2(3f, 2f), (Vector2)puff.transform.position);
            Assert.Equal(2, puff.GetComponent<ObjectWorldPosition>().ShadowLevel);

            // A cutscene plays its landing, whose clip raises the landing dust.
            var cutscene = Tests.Cutscenes.CutsceneBuild.NewCutscene("Jump down", 0.5f);
            // The cutscene plays the Land state on the entity through an actor track at time 0.
            // Land's event raises one landing puff within two frames.
            Tests.Cutscenes.CutsceneBuild.ForActor<PlayAnimatorStateWeight>(cutscene, kid.transform, 0f).stateName = "Land";
            cutscene.gameObject.SetActive(true);
            cutscene.Play();
            Engine.Frames(2);
            Assert.Single(Pooled("LandDust"), d => d.activeSelf);
        }

        static GameObject[] Pooled(string prefab)
        {
            // Pools are found by name under "Prefab Pools No Persistent", with one child for each
            // pooled copy.
            Transform pool = PrefabPoolingManager.Instance.transform.Find("Prefab Pools No Persistent/" + prefab + " Pool");
            return Enumerable.Range(0, pool.childCount).Select(i => pool.GetChild(i).gameObject).ToArray();
        }

        [Fact]
        public void AnAimingShooterFiresOnlyWhenItsClipTellsOfTheImportantMoment()
        {
            EnemyTests.Level();
            EnemyManager enemy = EnemyTests.Enemy(EnemyWorld.Center(5, 3), 3f);
            var bullet = EnemyWorld.Entity("Bullet", Vector2.zero, 0, typeof(Projectile));
            Inspector.Set(bullet.GetComponent<Projectile>(), "ignoreTags", "");
            var aim = ScriptableObject.CreateInstance<EnemyShootingBehaviourAim>();
            aim.projectilePrefab = bullet;
            aim.projectileSpeed = 2f;
            // Exactly one bullet from one fire point, and the origin is not random, so a single
            // shot yields a single projectile.
            aim.bullets = aim.firePoints = 1;
            aim.randomOrigin = false;
            var weapon = new GameObject("RangedWeapon");
            weapon.SetActive(false);
            weapon.transform.SetParent(enemy.transform, false);
            var fire = new GameObject("FirePoint").transform;
            fire.SetParent(weapon.transform, false);
            var shooting = weapon.AddComponent<EnemyShooting>();
            shooting.ignoreAnimation = true;
            shooting.shootBehaviours = new System.Collections.Generic.List<ShootBehaviour> { new ShootBehaviour { behaviour = aim, firePoint = fire } };
            weapon.SetActive(true);
            // The animator gets the shooter controller from World, whose Shoot clip carries the
            // event checked below.
            enemy.EnemyAnimation.Animator.runtimeAnimatorController = EnemyWorld.ShooterController();
            Engine.Frame();

            // Shoot is started as a coroutine on the shooting component, as the AI graph does.
            shooting.StartCoroutine(shooting.Shoot()); // the AI graph's call
            Engine.Frames(10);
            // Ten frames fall short of the clip's event, so no projectile exists yet, although
            // Shoot is already running.
            Assert.Empty(Object.FindObjectsOfType<Projectile>());

            Engine.Frames(5); // the Shoot clip's event at 0.2 s
            Assert.Single(Object.FindObjectsOfType<Projectile>());
        }
    }
}
