using CrossingSouls;
using CrossingSouls.Combat;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Tests.Enemies.World;
using W = Tests.World.WorldKit;

namespace Tests.World
{
    /// <summary>Hazards that move bodies (CSRigidbody) or rewrite the tile map, on a small map.</summary>
    public class BodyHazardTests : EngineTest
    {
        /// <summary>An entity with its shadow collider tagged as given, standing at `at`.</summary>
        static CSRigidbody Body(Vector2 at, string tag = "Player")
        {
            GameObject go = Entity("Body", at);
            go.transform.Find("Shadow/Collider").tag = tag;
            go.SetActive(true);
            return go.GetComponent<CSRigidbody>();
        }

        /// <summary>A zone: kinematic body (its children's messages reach it), "Shadow", "Sprite", a trigger "InteractiveArea".</summary>
        static GameObject Zone(string name, Vector2 at, Vector2 size)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.AddComponent<ObjectWorldPosition>();
            new GameObject("Shadow").transform.SetParent(go.transform, false);
            var sprite = new GameObject("Sprite");
            sprite.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            sprite.transform.SetParent(go.transform, false);
            var area = new GameObject("InteractiveArea");
            var box = area.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = size;
            area.transform.SetParent(go.transform, false);
            return go;
        }

        static AttackInfo Blast(string tag, Vector2 at)
        {
            GameObject go = W.Placed("Attacker", at, new Vector2(0.1f, 0.1f));
            go.tag = tag;
            go.SetActive(true);
            var attack = new AttackInfo();
            attack.ConfigureAttack(go.GetComponent<ObjectWorldPosition>(), Vector2.right);
            return attack;
        }

        [Fact]
        public void Conveyor_floor_carries_a_grounded_body_reverses_on_its_activator_and_lets_go_of_airborne_and_leaving_ones()
        {
            Playing();
            Map(12, 12);
            GameObject go = Zone("Conveyor", Center(5, 5), new Vector2(3 * Tile, 3 * Tile));
            var floor = go.AddComponent<MovingFloor>();
            W.Set(floor, "velocity", new Vector2(0.5f, 0));
            W.Set(floor, "type", System.Enum.ToObject(typeof(MovingFloor).GetNestedType("Type", System.Reflection.BindingFlags.NonPublic), 1));
            floor.startingState = CrossingSouls.HazardsV2.Activable.States.Active;
            go.SetActive(true);
            CSRigidbody body = Body(Center(5, 5));

            Engine.Frames(10);
            Assert.Equal(new Vector2(0.5f, 0), body.AccumulatedVelocity);
            Assert.True(body.CurrentPosition.x > Center(5, 5).x + 0.05f);
            Assert.True(go.GetComponent<ObjectWorldPosition>().SpriteRenderer.sharedMaterial.GetFloat("_OffsetX") > 0);

            floor.Active();
            Engine.Frames(2);
            Assert.Equal(new Vector2(-0.5f, 0), body.AccumulatedVelocity);
            body.ObjectWorldPosition.SpriteHeight = 1f;
            Engine.Frames(2);
            Assert.Equal(Vector2.zero, body.AccumulatedVelocity);
            body.ObjectWorldPosition.SpriteHeight = 0f;
            Engine.Frames(2);
            Assert.Equal(new Vector2(-0.5f, 0), body.AccumulatedVelocity);
            body.TraslateTo(Center(10, 10));
            Engine.Frames(3);
            Assert.Equal(Vector2.zero, body.AccumulatedVelocity);
        }

        [Fact]
        public void Push_zone_shoves_a_body_on_entry_and_again_every_stayDOT_while_it_stays()
        {
            Playing();
            Map(30, 6);
            var go = new GameObject("Push");
            go.transform.position = Center(15, 3);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            go.GetComponent<BoxCollider2D>().size = new Vector2(30 * Tile, Tile);
            var push = go.AddComponent<PlayerPush>();
            W.Set(push, "direction", Vector2.right);
            W.Set(push, "distance", Tile);
            W.Set(push, "time", 0.1f);
            CSRigidbody body = Body(Center(2, 3));

            Engine.Frames(20);
            Assert.Equal(Center(3, 3).x, body.CurrentPosition.x, 1);
            W.Set(push, "stayDOT", 0.25f);
            Engine.Frames(60);
            Assert.True(body.CurrentPosition.x > Center(5, 3).x);
        }

        [Fact]
        public void Wind_blown_prop_spins_when_touched_and_drifts_along_with_a_walking_hero()
        {
            Playing();
            Map(30, 6);
            GameObject go = Entity("Can", Center(4, 3));
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var rb = go.GetComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Dynamic;
            rb.gravityScale = 0;
            go.AddComponent<WindEffect>();
            go.SetActive(true);
            CSRigidbody hero = Body(Center(2, 3));
            Engine.Frame();

            hero.SetVelocity(new Vector2(3, 0));
            Engine.Frames(40);
            Assert.NotEqual(0f, rb.angularVelocity);
            Assert.True(go.GetComponent<CSRigidbody>().CurrentPosition.x > Center(4, 3).x + 0.5f);
        }

        [Fact]
        public void Bomb_only_wall_breaks_for_bombs_alone()
        {
            W.GameState(GameManager.States.Playing);
            GameObject go = W.Placed("Wall", Vector2.zero, new Vector2(1, 1));
            foreach (string child in new[] { "Collider", "DamageArea", "VFX", "Sprite" })
                new GameObject(child).transform.SetParent(go.transform, false);
            go.transform.Find("Collider").gameObject.AddComponent<BoxCollider2D>();
            go.transform.Find("DamageArea").gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            var vfx = go.transform.Find("VFX").gameObject.AddComponent<ParticleSystem>();
            go.transform.Find("Sprite").gameObject.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            var animator = go.AddComponent<Animator>();
            var wall = go.AddComponent<DestructibleWall>();
            wall.debris = new Debris[0];
            go.SetActive(true);
            Engine.Frame();

            go.SendMessageUpwards("TakeDamage", Blast("Player", Vector2.zero));
            Assert.False(animator.GetBool("Destroy"));
            Assert.True(go.transform.Find("Collider").GetComponent<Collider2D>().enabled);
            go.SendMessageUpwards("TakeDamage", Blast("Bomb", Vector2.zero));
            Assert.True(animator.GetBool("Destroy"));
            Assert.True(vfx.isPlaying);
            Assert.False(go.transform.Find("Collider").GetComponent<Collider2D>().enabled);
            Assert.False(go.transform.Find("DamageArea").GetComponent<Collider2D>().enabled);
        }

        [Fact]
        public void Dig_spot_is_dug_by_a_bomb_on_its_four_tiles_only()
        {
            Playing();
            Map(12, 12);
            var go = new GameObject("Dig");
            go.SetActive(false);
            go.transform.position = new Vector2(3 * Tile, 3 * Tile);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            foreach (string child in new[] { "Sprite", "SFX", "VFX" })
                new GameObject(child).transform.SetParent(go.transform, false);
            var sprite = go.transform.Find("Sprite").gameObject.AddComponent<SpriteRenderer>();
            go.transform.Find("SFX").gameObject.AddComponent<AudioSource>();
            go.transform.Find("VFX").gameObject.AddComponent<ParticleSystem>();
            var dig = go.AddComponent<DiggingZone>();
            var hole = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            dig.diggedChunk = new[] { hole };
            dig.debris = new Debris[0];
            dig.onDigging = new AudioClip();
            int dug = 0;
            dig.unityEvent = new UnityEvent();
            dig.unityEvent.AddListener(() => dug++);
            go.SetActive(true);
            Engine.Frame();

            go.SendMessage("TakeDamage", Blast("Bomb", Center(6, 6)));
            go.SendMessage("TakeDamage", Blast("Player", Center(3, 3)));
            Assert.Equal(0, dug);
            go.SendMessage("TakeDamage", Blast("Bomb", Center(3, 3)));
            Assert.Equal(1, dug);
            Assert.Same(hole, sprite.sprite);
            Assert.True(go.transform.Find("SFX").GetComponent<AudioSource>().isPlaying);
            go.SendMessage("TakeDamage", Blast("Bomb", Center(2, 2)));
            Assert.Equal(1, dug);
        }

        [Fact]
        public void Collapsing_floor_breaks_then_turns_its_tiles_to_void()
        {
            Playing();
            var map = Map(12, 12);
            var go = new GameObject("Floor");
            go.SetActive(false);
            go.transform.position = new Vector2(4 * Tile, 4 * Tile);
            var sprite = go.AddComponent<SpriteRenderer>();
            sprite.sprite = Sprite.Create(new Texture2D(128, 128), new Rect(0, 0, 128, 128), Vector2.zero);
            sprite.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            var animator = go.AddComponent<Animator>();
            var floor = go.AddComponent<DestroyFloor>();
            W.Set(floor, "destructionTime", 0.5f);
            go.SetActive(true);

            floor.Destroy();
            Engine.Frame();
            Assert.True(animator.GetBool("Break"));
            Assert.Equal(FloorId, map.GetTile(4, 4, 0));
            Engine.Frames(40);
            Assert.True(animator.GetBool("Destroy"));
            var tiles = map.GetComponent<CrossingSouls.TileDev.TileManager>();
            foreach (var (x, y) in new[] { (4, 4), (5, 4), (4, 5), (5, 5) })
                Assert.Equal(-1, tiles.GetTile(x, y).GetID(0));
            Assert.Equal(FloorId, tiles.GetTile(6, 5).GetID(0));
            Assert.Equal(FloorId, tiles.GetTile(3, 4).GetID(0));
        }

        [Fact]
        public void Train_rides_up_and_shakes_the_camera_harder_as_it_nears_the_hero_while_playing()
        {
            W.GameState(GameManager.States.Playing);
            W.MakeHero(Vector2.zero);
            var shaker = new GameObject("Camera").AddComponent<ProCamera2DShake>();
            var preset = ScriptableObject.CreateInstance<ConstantShakePreset>();
            var go = new GameObject("Train");
            go.SetActive(false);
            go.transform.position = new Vector2(0, -10);
            go.AddComponent<Rigidbody2D>().gravityScale = 0;
            var train = go.AddComponent<Train>();
            W.Set(train, "speed", 6f);
            W.Set(train, "shake", preset);
            go.SetActive(true);

            Engine.Frame();
            var shake = (ConstantShakePreset)W.Get(shaker, "m_constant");
            Assert.NotSame(preset, shake);
            Assert.Equal(10f, shake.Intensity, 0);
            Engine.Frames(30);
            Assert.Equal(5 + 50f / 7, shake.Intensity, 0);
            W.GameState(GameManager.States.InGameCutscene);
            Engine.Frames(30);
            Assert.Equal(5 + 50f / 7, shake.Intensity, 0);
            Assert.Equal(-4, go.transform.position.y, 0);
        }
    }
}
