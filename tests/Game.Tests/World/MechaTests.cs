/*
 * Tests the mecha boss arena's parts against a tile map from Arena, whose tile IDs the platforms,
 * ring and bombs read or rewrite. Platform builds one 3x3 trigger platform with a fire child and a
 * controller that raises AnimationFinished when its Destroy clip ends. It can place the platform
 * under a shared floor transform, which MechaPlatformController and the bomb task then read. The
 * tests step frames and check tile IDs, destroyed flags, rigidbody gravity, blackboard hit
 * counters and where a drowned hero respawns.
 */
using System.Linq;
using CrossingSouls;
using CrossingSouls.Entity;
using CrossingSouls.Entity.Enemies;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using UnityEngine;
using Xunit;
using static Tests.Enemies.World;
using W = Tests.World.WorldKit;

namespace Tests.World
{
    /// <summary>The mecha boss's arena: platforms rewriting their 3x3 tiles (metal 52 on level 1, wall 51 / lava 37 under), bombs, ring, hits.</summary>
    public class MechaTests : EngineTest
    {
        /// <summary>
        /// The lambda gives 0 on level 0 and -1 on every other level. Later checks read 0 as
        /// untouched ground and -1 as cleared.
        /// </summary>
        static CrossingSouls.TileDev.TileManager Arena(int w, int h) { return W.Tiles(w, h, 2, l => l == 0 ? 0 : -1); }

        static MechaPlaforms Platform(Vector2 at, Transform floor = null, bool active = true)
        {
            // The object is created inactive, so the collider size, the children and the animator
            // controller are all in place before MechaPlaforms is added and the object switched
            // on.
            GameObject go = W.Child(floor ? floor.gameObject : null, "Platform", false, typeof(BoxCollider2D), typeof(Animator));
            go.transform.position = at;
            // The trigger spans three tiles each way, matching the 3x3 block of tiles the platform
            // writes.
            go.GetComponent<BoxCollider2D>().size = Vector2.one * 3 * Tile;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            W.Child(go, "MechaFireFloor3x3", false);
            W.Drawn(W.Child(go, "Sprite"));
            // Its controller: Destroy plays the breaking clip, whose last frame's event tells the platform.
            go.GetComponent<Animator>().runtimeAnimatorController = W.EndsWithEvent("Idle", "Destroy", 1f, "AnimationFinished");
            var platform = go.AddComponent<MechaPlaforms>();
            go.SetActive(active);
            return platform;
        }

        [Fact]
        public void Mecha_platform_burns_and_breaks_into_gap_and_lava()
        {
            W.GameState(GameManager.States.Playing);
            var tiles = Arena(12, 12);
            var hero = W.MakeHero(new Vector2(7, 7));
            MechaPlaforms platform = Platform(Vector2.one * 5 * Tile);
            GameObject fire = platform.transform.Find("MechaFireFloor3x3").gameObject;
            // A platform centred on tile 5,5 has already written metal 52 on level 1 over tiles 4
            // to 6, and wall 51 on level 0 in row 3, just below the block.
            Assert.Equal(52, tiles.GetTile(4, 6).GetID(1));
            Assert.Equal(51, tiles.GetTile(6, 3).GetID(0));

            W.MoveHero(hero, Vector2.one * 5 * Tile);
            Engine.Frames(5);
            Assert.True(fire.activeSelf);
            // After the hero's visit lights the fire, Appear starts the break. Sixty frames later
            // the platform is Destroyed with its Destroy bool set, yet the tiles change only once
            // the clip's AnimationFinished event arrives.
            platform.Appear(0.2f, false);
            Engine.Frames(60);
            Assert.True(platform.Destroyed && platform.GetComponent<Animator>().GetBool("Destroy"));
            Assert.Equal(52, tiles.GetTile(5, 5).GetID(1));                  // until the breaking clip ends
            Engine.Frames(20);
            // Once the clip has ended, level 1 at the centre is cleared to -1, the row below turns
            // to lava 37, and the fire is off.
            Assert.Equal(-1, tiles.GetTile(5, 5).GetID(1));
            Assert.Equal(37, tiles.GetTile(5, 4).GetID(0));
            Assert.False(fire.activeSelf);
        }

        [Fact]
        public void Floor_grid_sends_its_pattern_row_by_row()
        {
            W.GameState(GameManager.States.Playing);
            Arena(16, 16);
            var floor = new GameObject("Floor").transform;
            // Fills the floor with 11 × 15 = 165 children. Only child 0, at tile 4,4, and child
            // 15, at tile 10,10, are active; the rest sit inactive at 10,10.
            for (int k = 0; k < 11 * 15; k++)
                Platform(k == 0 ? Center(4, 4) : Center(10, 10), floor, k == 0 || k == 15);
            var controller = new GameObject("Mecha floor").AddComponent<MechaPlatformController>();
            // Private fields are set by reflection: rows a quarter second apart, a 0.1 floor
            // timer, fire off and an empty pattern.
            W.Set(controller, "rowDelay", 0.25f);
            W.Set(controller, "floorTimer", 0.1f);
            W.Set(controller, "ActiveFire", false);
            W.Set(controller, "floorPattern", new MechaFloorPattern());
            Engine.Frame();
            var first = floor.GetChild(0).GetComponent<MechaPlaforms>();
            var second = floor.GetChild(15).GetComponent<MechaPlaforms>();

            // Setting debug to 2 starts the pattern. Child 0 is destroyed within 20 frames with
            // its fire off, while child 15 falls only after 15 more frames.
            W.Set(controller, "debug", 2);
            Engine.Frames(20);
            Assert.True(first.Destroyed && !first.ActiveFire);
            Assert.False(second.Destroyed);
            Engine.Frames(15);
            Assert.True(second.Destroyed);
        }

        [Fact]
        public void Bombs_drop_on_the_intact_platforms_nearest_the_target()
        {
            W.GameState(GameManager.States.Playing);
            var tiles = Arena(20, 8);
            var floor = new GameObject("Floor").transform;
            // Four platforms stand along row 4, and the one at column 7 is marked destroyed. From
            // the target at column 6 the distances are 1, 2, 4 and 10 for columns 7, 4, 10 and 16.
            var near = Platform(Center(4, 4), floor);
            Platform(Center(7, 4), floor).Destroyed = true;
            var next = Platform(Center(10, 4), floor);
            Platform(Center(16, 4), floor);
            var target = new GameObject("Hero").transform;
            target.position = Center(6, 4);
            GameObject bomb = Entity("Bomb", Vector2.zero, 0, typeof(DroppableProjectile));
            bomb.GetComponent<CSRigidbody>().gravityScale = 1f;
            bomb.GetComponent<DroppableProjectile>().attackInfo = new CrossingSouls.Combat.AttackInfo(null, 1f);

            var task = new MechaPlatformBomb();
            task.mechaFloor.value = floor;
            task.target.value = target;
            task.bomb.value = bomb;
            // Two bombs are asked for. They must land over columns 4 and 10, skipping the
            // destroyed platform at 7 even though it is the closest.
            task.bombNumber.value = 2;
            task.warningTime.value = 0.5f;
            // ExecuteAction is called once directly, with the target as agent and a fresh
            // Blackboard, and it returns Success at once.
            Assert.Equal(Status.Success, task.ExecuteAction(target, target.gameObject.AddComponent<Blackboard>()));

            var dropped = Object.FindObjectsOfType<DroppableProjectile>().Where(b => b.gameObject.activeInHierarchy)
                .Select(b => b.GetComponent<CSRigidbody>()).ToList();
            Assert.Equal(new[] { tiles.GetTile(near.transform.position), tiles.GetTile(next.transform.position) },
                dropped.Select(b => tiles.GetTile(b.CurrentPosition)).OrderBy(t => t.X));
            // The dropped bombs hang with gravity 0 during the 0.5 s warning and fall with gravity
            // 1 once 35 frames have passed.
            Assert.All(dropped, b => Assert.Equal(0f, b.gravityScale));
            Engine.Frames(35);
            Assert.All(dropped, b => Assert.Equal(1f, b.gravityScale));
        }

        [Fact]
        public void Outer_ring_collapses_to_void()
        {
            W.GameState(GameManager.States.Playing);
            var tiles = Arena(16, 16);
            GameObject go = W.Child(null, "Ring", false);
            // The ring sits just past the corner of tile 2,2, sized by the picture it is drawn
            // with.
            go.transform.position = Vector2.one * (2 * Tile + 0.1f);
            W.Drawn(go, W.Picture(640));
            var ring = go.AddComponent<MechaRingPlatform>();
            W.Set(ring, "destructionTime", 0.5f);
            go.SetActive(true);

            // Setting destroy starts the collapse. After 20 frames, tile 2,2 is still 0. Thirty
            // frames later the five listed tiles are -1, while tiles 7,7 and 13,13 keep 0 and the
            // ring object is gone.
            ring.destroy = true;
            Engine.Frames(20);
            Assert.Equal(0, tiles.GetTile(2, 2).GetID(0));
            Engine.Frames(30);
            foreach (var (x, y) in new[] { (2, 2), (6, 7), (12, 12), (7, 2), (8, 8) })
                Assert.Equal(-1, tiles.GetTile(x, y).GetID(0));
            Assert.Equal(0, tiles.GetTile(7, 7).GetID(0));
            Assert.Equal(0, tiles.GetTile(13, 13).GetID(0));
            Assert.True(go == null);
        }

        [Fact]
        public void Mecha_counts_hits_down_and_tells_its_graph()
        {
            Tests.Enemies.EnemyTests.Level();
            GameObject go = Entity("Mecha", Center(4, 2), LayerMask.NameToLayer("Enemy"), typeof(Animator), typeof(EnemyRealm),
                typeof(EnemyController), typeof(EnemyAnimation), typeof(EnemyAudio), typeof(EnemyFXs), typeof(Blackboard),
                typeof(FSMOwner), typeof(EnemyManager), typeof(MechaDamage));
            GameObject area = W.Child(go, "DamageArea", true, typeof(BoxCollider2D));
            W.Set(go.GetComponent<EnemyFXs>(), "hitEffectPrefabs", new GameObject[0]);
            var bb = go.GetComponent<Blackboard>();
            bb.AddVariable("Hits", 3f);
            // Hits and _currentHits both start at 3. Two hits of 5 damage each leave 1, so each
            // hit takes off one whatever its damage, and MechaDamage's health reads the same
            // value.
            bb.AddVariable("_currentHits", 3f);
            bb.AddVariable("Enemy Name", "Mecha");
            // A one-state FSM gives MechaDamage a graph to send Taken Damage to.
            var fsm = (FSM)go.GetComponent<FSMOwner>().graph;
            fsm.primeNode = fsm.AddNode<FSMState>("Idle");
            go.SetActive(true);
            Engine.Frame();

            // Sent from the DamageArea child, the message travels up to TakeDamage on the mecha
            // root.
            area.SendMessageUpwards("TakeDamage", new CrossingSouls.Combat.AttackInfo(null, 5f));
            area.SendMessageUpwards("TakeDamage", new CrossingSouls.Combat.AttackInfo(null, 5f));
            Assert.Equal(1f, (float)bb.GetVariable("_currentHits").value);
            Assert.Equal(1f, go.GetComponent<MechaDamage>().CurrentHealth);
            Assert.Contains(fsm.receivedEvents, e => e.name == "Taken Damage");
        }

        [Fact]
        public void Drowned_hero_comes_back_on_the_nearest_intact_platform()
        {
            Tests.Hero.HeroWorld.Game();
            var tiles = Tests.Hero.HeroWorld.Map();
            // Water at column 5, rows 2 and 3, lies between the hero at 3,3 and the platforms at
            // columns 6 and 8.
            foreach (int y in new[] { 2, 3 })
                tiles.Map.SetTile(5, y, 0, Tests.Hero.HeroWorld.Water);
            var hero = Tests.Hero.HeroWorld.Hero(Center(3, 3));
            var floor = new GameObject("Floor").transform;
            foreach (int x in new[] { 6, 8, 1 })
                W.Child(floor.gameObject, "Platform", false, typeof(MechaPlaforms)).transform.position = Center(x, 3);
            // The first child, the platform at column 6, is destroyed. From the water at column 5,
            // the nearest intact platform is then at 8, three tiles away, rather than the one at
            // 1, four tiles away.
            floor.GetChild(0).GetComponent<MechaPlaforms>().Destroyed = true;
            new GameObject("Mecha floor").AddComponent<MechaPlatformController>();
            Engine.Frame();

            Engine.SetKey(KeyCode.D, true);
            // Holding D walks the hero right for at most 120 frames, stopping early once it
            // drowns.
            for (int i = 0; i < 120 && hero.CharacterDamage.State != CrossingSouls.Player.CharacterDamage.States.Drown; i++)
                Engine.Frame();
            Engine.SetKey(KeyCode.D, false);
            // The respawn point recorded is the platform's tile 8,3 on level 1.
            Assert.Same(tiles.GetTile(8, 3), hero.Parent.LastFloorTile.tile);
            Assert.Equal(1, hero.Parent.LastFloorTile.level);

            // Logging is captured from here, so the last check can see any exception raised while
            // no intact platform remains.
            var logs = Tests.Dialogue.DialogueKit.Logs();                      // every platform down, he walks back in
            foreach (Transform p in floor) p.GetComponent<MechaPlaforms>().Destroyed = true;
            Assert.True(Tests.Start.StartTests.RunUntil(() => hero.CharacterDamage.State == CrossingSouls.Player.CharacterDamage.States.Normal, 5f));
            Engine.SetKey(KeyCode.A, true);
            Assert.True(Tests.Start.StartTests.RunUntil(() => hero.CharacterDamage.State == CrossingSouls.Player.CharacterDamage.States.Drown, 3f));
            Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));
        }
    }
}
