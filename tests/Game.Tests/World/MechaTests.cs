using System.Linq;
using CrossingSouls;
using CrossingSouls.Entity;
using CrossingSouls.Entity.Enemies;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using tk2dRuntime.TileMap;
using UnityEngine;
using Xunit;
using static Tests.Enemies.World;
using W = Tests.World.WorldKit;

namespace Tests.World
{
    /// <summary>The mecha boss's arena: platforms that rewrite their tiles, the floor grid, bombs, the outer ring, hit counting.</summary>
    public class MechaTests : EngineTest
    {
        /// <summary>A two-layer map (floor, raised floor) whose tile ids reach the arena's metal (52), wall (51) and lava (37).</summary>
        static CrossingSouls.TileDev.TileManager Arena(int w, int h)
        {
            var go = new GameObject("TileMap");
            go.SetActive(false);
            var map = go.AddComponent<tk2dTileMap>();
            map.data.tileSize = new Vector3(Tile, Tile, 1f);
            map.data.tileInfo = Enumerable.Range(0, 53).Select(i => new TileInfo { stringVal = "Floor" }).ToArray();
            map.Create(w, h, 2);
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                    map.SetTile(x, y, 0, 0);
            var tm = go.AddComponent<CrossingSouls.TileDev.TileManager>();
            tm.Map = map;
            go.SetActive(true);
            return tm;
        }

        /// <summary>A 3x3 platform as the arena's prefab holds it: trigger, animator, "Sprite", the fire "MechaFireFloor3x3".</summary>
        static MechaPlaforms Platform(Vector2 at, Transform parent = null)
        {
            var go = new GameObject("Platform");
            go.SetActive(false);
            go.transform.SetParent(parent);
            go.transform.position = at;
            go.AddComponent<BoxCollider2D>().size = Vector2.one * 3 * Tile;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<Animator>();
            var fire = new GameObject("MechaFireFloor3x3");
            fire.SetActive(false);
            fire.transform.SetParent(go.transform, false);
            var sprite = new GameObject("Sprite");
            sprite.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            sprite.transform.SetParent(go.transform, false);
            var platform = go.AddComponent<MechaPlaforms>();
            go.SetActive(true);
            return platform;
        }

        [Fact]
        public void Platform_burns_a_grounded_hero_and_when_destroyed_turns_its_tiles_to_gap_and_lava_once_its_animation_ends()
        {
            W.GameState(GameManager.States.Playing);
            var tiles = Arena(12, 12);
            var hero = W.MakeHero(new Vector2(7, 7));
            MechaPlaforms platform = Platform(new Vector2(5 * Tile, 5 * Tile));
            GameObject fire = platform.transform.Find("MechaFireFloor3x3").gameObject;
            Assert.Equal(52, tiles.GetTile(4, 6).GetID(1));
            Assert.Equal(51, tiles.GetTile(6, 3).GetID(0));

            W.MoveHero(hero, new Vector2(5 * Tile, 5 * Tile));
            Engine.Frames(5);
            Assert.True(fire.activeSelf);

            platform.Appear(0.2f, false);
            Engine.Frames(60);
            Assert.True(platform.Destroyed);
            Assert.True(platform.GetComponent<Animator>().GetBool("Destroy"));
            Assert.Equal(52, tiles.GetTile(5, 5).GetID(1));
            platform.AnimationFinished();
            Engine.Frame();
            Assert.Equal(-1, tiles.GetTile(5, 5).GetID(1));
            Assert.Equal(37, tiles.GetTile(5, 4).GetID(0));
            Assert.False(fire.activeSelf);

            platform.Appear(0.2f, true);
            platform.AnimationFinished();
            Engine.Frame();
            Assert.Equal(52, tiles.GetTile(5, 5).GetID(1));
        }

        [Fact]
        public void Floor_grid_started_from_the_inspector_sends_its_pattern_row_by_row()
        {
            W.GameState(GameManager.States.Playing);
            Arena(16, 16);
            var floor = new GameObject("Floor").transform;
            for (int k = 0; k < 11 * 15; k++)
            {
                if (k == 0) Platform(Center(4, 4), floor);
                else if (k == 15) Platform(Center(10, 10), floor);
                else
                {
                    var off = new GameObject("Off");
                    off.SetActive(false);
                    off.transform.SetParent(floor);
                }
            }
            var controller = new GameObject("Mecha floor").AddComponent<MechaPlatformController>();
            W.Set(controller, "rowDelay", 0.25f);
            W.Set(controller, "floorTimer", 0.1f);
            W.Set(controller, "ActiveFire", false);
            var pattern = new MechaFloorPattern();
            W.Set(controller, "floorPattern", pattern);
            Engine.Frame();
            var first = floor.GetChild(0).GetComponent<MechaPlaforms>();
            var second = floor.GetChild(15).GetComponent<MechaPlaforms>();

            W.Set(controller, "debug", 2);
            Engine.Frames(20);
            Assert.True(first.Destroyed);
            Assert.False(first.ActiveFire);
            Assert.False(second.Destroyed);
            Engine.Frames(15);
            Assert.True(second.Destroyed);
        }

        [Fact]
        public void Bomb_attack_drops_held_bombs_on_the_intact_platforms_nearest_the_target()
        {
            W.GameState(GameManager.States.Playing);
            var tiles = Arena(20, 8);
            var floor = new GameObject("Floor").transform;
            var near = Platform(Center(4, 4), floor);
            var broken = Platform(Center(7, 4), floor);
            broken.Destroyed = true;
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
            task.bombNumber.value = 2;
            task.warningTime.value = 0.5f;
            Assert.Equal(Status.Success, task.ExecuteAction(target, new GameObject("AI").AddComponent<Blackboard>()));

            var dropped = Object.FindObjectsOfType<DroppableProjectile>().Where(b => b.gameObject.activeInHierarchy).ToList();
            Assert.Equal(2, dropped.Count);
            Assert.Contains(dropped, b => tiles.GetTile(b.GetComponent<ObjectWorldPosition>().CurrentPosition) == tiles.GetTile(near.transform.position));
            Assert.Contains(dropped, b => tiles.GetTile(b.GetComponent<ObjectWorldPosition>().CurrentPosition) == tiles.GetTile(next.transform.position));
            Assert.All(dropped, b => Assert.Equal(0f, b.GetComponent<CSRigidbody>().gravityScale));
            Engine.Frames(35);
            Assert.All(dropped, b => Assert.Equal(1f, b.GetComponent<CSRigidbody>().gravityScale));
        }

        [Fact]
        public void Outer_ring_collapses_to_void_when_flagged_and_goes_away()
        {
            W.GameState(GameManager.States.Playing);
            var tiles = Arena(16, 16);
            var go = new GameObject("Ring");
            go.SetActive(false);
            go.transform.position = new Vector2(2 * Tile + 0.1f, 2 * Tile + 0.1f);
            go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(640, 640), new Rect(0, 0, 640, 640), Vector2.zero);
            go.GetComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            var ring = go.AddComponent<MechaRingPlatform>();
            W.Set(ring, "destructionTime", 0.5f);
            go.SetActive(true);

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
        public void Mecha_counts_hits_down_on_its_blackboard_and_tells_its_graph()
        {
            Tests.Enemies.EnemyTests.Level();
            GameObject go = Entity("Mecha", Center(4, 2), LayerMask.NameToLayer("Enemy"), typeof(Animator), typeof(EnemyRealm),
                typeof(EnemyController), typeof(EnemyAnimation), typeof(EnemyAudio), typeof(EnemyFXs), typeof(Blackboard),
                typeof(FSMOwner), typeof(EnemyManager), typeof(MechaDamage));
            var area = new GameObject("DamageArea");
            area.transform.SetParent(go.transform, false);
            area.AddComponent<BoxCollider2D>();
            W.Set(go.GetComponent<EnemyFXs>(), "hitEffectPrefabs", new GameObject[0]);
            var bb = go.GetComponent<Blackboard>();
            bb.AddVariable("Hits", 3f);
            bb.AddVariable("_currentHits", 3f);
            bb.AddVariable("Enemy Name", "Mecha");
            var fsm = (FSM)go.GetComponent<FSMOwner>().graph;
            fsm.primeNode = fsm.AddNode<FSMState>("Idle");
            go.SetActive(true);
            Engine.Frame();

            var hit = new CrossingSouls.Combat.AttackInfo(null, 5f);
            area.SendMessageUpwards("TakeDamage", hit);
            area.SendMessageUpwards("TakeDamage", hit);
            Assert.Equal(1f, (float)bb.GetVariable("_currentHits").value);
            Assert.Equal(1f, go.GetComponent<MechaDamage>().CurrentHealth);
            Assert.Contains(fsm.receivedEvents, e => e.name == "Taken Damage");
        }

        [Fact]
        public void A_hero_drowning_in_the_arena_comes_back_on_the_nearest_intact_platform()
        {
            Tests.Hero.HeroWorld.Game();
            var tiles = Tests.Hero.HeroWorld.Map();
            tiles.Map.SetTile(5, 3, 0, Tests.Hero.HeroWorld.Water);
            var hero = Tests.Hero.HeroWorld.Hero(Tests.Hero.HeroWorld.Cell(3, 3));
            var floor = new GameObject("Floor").transform;
            foreach (var (x, broken) in new[] { (6, true), (8, false), (1, false) })
            {
                var platform = new GameObject("Platform");
                platform.SetActive(false);
                platform.transform.SetParent(floor);
                platform.transform.position = Tests.Hero.HeroWorld.Cell(x, 3);
                platform.AddComponent<MechaPlaforms>().Destroyed = broken;
            }
            new GameObject("Mecha floor").AddComponent<MechaPlatformController>();
            Engine.Frame();

            Engine.SetKey(KeyCode.D, true);
            for (int i = 0; i < 120 && hero.CharacterDamage.State != CrossingSouls.Player.CharacterDamage.States.Drown; i++)
                Engine.Frame();
            Engine.SetKey(KeyCode.D, false);
            Assert.Equal(CrossingSouls.Player.CharacterDamage.States.Drown, hero.CharacterDamage.State);
            Assert.Same(tiles.GetTile(8, 3), hero.Parent.LastFloorTile.tile);
            Assert.Equal(1, hero.Parent.LastFloorTile.level);
        }
    }
}
