/*
 * Exercises hazards that move CSRigidbody bodies, break under attacks or rewrite tiles on a small
 * map built by Map. Walker makes a body whose shadow collider is tagged Player. Blast makes an
 * AttackInfo whose attacker tag decides whether a hazard reacts. Trigger makes an inactive trigger
 * box that each test configures before activating it. Positions are tile centres from Center, and
 * sizes are multiples of Tile.
 */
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
        /// <summary>
        /// Builds a body through Entity and tags its Shadow/Collider child Player before
        /// activation, so the hazards meet a player-tagged collider.
        /// </summary>
        static CSRigidbody Walker(Vector2 at)
        {
            GameObject go = Entity("Body", at);
            go.transform.Find("Shadow/Collider").tag = "Player";
            go.SetActive(true);
            return go.GetComponent<CSRigidbody>();
        }

        /// <summary>
        /// The attacker is a tiny placed object at the blast point; its tag (Bomb or Player here)
        /// and its position are what the wall and the dig spot check.
        /// </summary>
        static AttackInfo Blast(string tag, Vector2 at)
        {
            GameObject go = W.Placed("Attacker", at, Vector2.one * 0.1f);
            go.tag = tag;
            go.SetActive(true);
            return new AttackInfo(go.GetComponent<ObjectWorldPosition>(), 1f);
        }

        /// <summary>
        /// Left inactive so its component and fields can be set before it wakes.
        /// </summary>
        static GameObject Trigger(string name, Vector2 at, Vector2 size)
        {
            GameObject go = W.Child(null, name, false, typeof(BoxCollider2D));
            go.transform.position = at;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.GetComponent<BoxCollider2D>().size = size;
            return go;
        }

        [Fact]
        public void Conveyor_carries_grounded_bodies_and_reverses()
        {
            Playing();
            Map(12, 12);
            GameObject go = W.Body(W.Child(null, "Conveyor", false, typeof(ObjectWorldPosition)));
            go.transform.position = Center(5, 5);
            W.Child(go, "Shadow");
            W.Drawn(W.Child(go, "Sprite"));
            BoxCollider2D area = W.Child(go, "InteractiveArea", true, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
            area.isTrigger = true;
            // The area is 3 tiles square around Center(5, 5) and reaches 1.5 tiles each way, so a
            // body at Center(10, 10) is well outside it.
            area.size = Vector2.one * 3 * Tile;
            var floor = go.AddComponent<MovingFloor>();
            W.Set(floor, "velocity", new Vector2(0.5f, 0));
            // The conveyor's type field is a non-public nested enum, so its value 1 is built by
            // reflection rather than named.
            W.Set(floor, "type", System.Enum.ToObject(typeof(MovingFloor).GetNestedType("Type", System.Reflection.BindingFlags.NonPublic), 1));
            floor.startingState = CrossingSouls.HazardsV2.Activable.States.Active;
            go.SetActive(true);
            CSRigidbody body = Walker(Center(5, 5));

            Engine.Frames(10);
            // A grounded body inside the area takes exactly the floor's velocity, and the sprite
            // material's _OffsetX shows the belt scrolling.
            Assert.Equal(new Vector2(0.5f, 0), body.AccumulatedVelocity);
            Assert.True(body.CurrentPosition.x > Center(5, 5).x + 0.05f);
            Assert.True(go.GetComponent<ObjectWorldPosition>().SpriteRenderer.sharedMaterial.GetFloat("_OffsetX") > 0);
            // Calling Active() on the running floor is expected to reverse the belt, so the body's
            // velocity becomes (-0.5, 0).
            floor.Active();
            Engine.Frames(2);
            Assert.Equal(new Vector2(-0.5f, 0), body.AccumulatedVelocity);
            // A SpriteHeight of 1 puts the body off the ground, so it is no longer carried; the
            // height goes back to 0 before the next case.
            body.ObjectWorldPosition.SpriteHeight = 1f;
            Engine.Frames(2);
            Assert.Equal(Vector2.zero, body.AccumulatedVelocity);
            body.ObjectWorldPosition.SpriteHeight = 0f;
            // Moving the body out of the area must also stop the carry.
            body.TraslateTo(Center(10, 10));
            Engine.Frames(3);
            Assert.Equal(Vector2.zero, body.AccumulatedVelocity);
        }

        [Fact]
        public void Push_zone_shoves_on_entry_and_every_stayDOT()
        {
            Playing();
            Map(30, 6);
            // The zone is a strip 30 tiles wide and 1 tile high across row 3 that shoves right by
            // one tile over 0.1 seconds.
            GameObject go = Trigger("Push", Center(15, 3), new Vector2(30 * Tile, Tile));
            var push = go.AddComponent<PlayerPush>();
            W.Set(push, "direction", Vector2.right);
            W.Set(push, "distance", Tile);
            W.Set(push, "time", 0.1f);
            go.SetActive(true);
            CSRigidbody body = Walker(Center(2, 3));

            Engine.Frames(20);
            // On entry the body moves one tile, from Center(2, 3) to Center(3, 3), checked to one
            // decimal place.
            Assert.Equal(Center(3, 3).x, body.CurrentPosition.x, 1);
            // With stayDOT set to 0.25 after entry, repeated shoves are expected while the body
            // stays inside: after 60 frames it must be past Center(5, 3), more than two further
            // tiles.
            W.Set(push, "stayDOT", 0.25f);
            Engine.Frames(60);
            Assert.True(body.CurrentPosition.x > Center(5, 3).x);
        }

        [Fact]
        public void Wind_blown_prop_spins_and_drifts_with_the_hero()
        {
            Playing();
            Map(30, 6);
            // The rigidbody is made dynamic with zero gravity, so gravity does not pull the can
            // off its row while the wind effect moves it.
            GameObject go = Entity("Can", Center(4, 3), 0, typeof(WindEffect));
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var rb = go.GetComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Dynamic;
            rb.gravityScale = 0;
            go.SetActive(true);
            CSRigidbody hero = Walker(Center(2, 3));
            Engine.Frame();

            // Driving the hero into the can at velocity (3, 0) must, 40 frames later, leave the
            // can spinning and more than half a unit further right.
            hero.SetVelocity(new Vector2(3, 0));
            Engine.Frames(40);
            Assert.NotEqual(0f, rb.angularVelocity);
            Assert.True(go.GetComponent<CSRigidbody>().CurrentPosition.x > Center(4, 3).x + 0.5f);
        }

        [Fact]
        public void Bomb_only_wall_breaks_for_bombs_alone()
        {
            W.GameState(GameManager.States.Playing);
            GameObject go = W.Placed("Wall", Vector2.zero, Vector2.one);
            Collider2D solid = W.Child(go, "Collider", true, typeof(BoxCollider2D)).GetComponent<Collider2D>();
            Collider2D area = W.Child(go, "DamageArea", true, typeof(BoxCollider2D)).GetComponent<Collider2D>();
            var vfx = W.Child(go, "VFX", true, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            W.Drawn(W.Child(go, "Sprite"));
            var animator = go.AddComponent<Animator>();
            go.AddComponent<DestructibleWall>().debris = new Debris[0];
            go.SetActive(true);
            Engine.Frame();

            // A Player-tagged blast leaves the wall whole: no Destroy flag, and the solid collider
            // is still on.
            go.SendMessage("TakeDamage", Blast("Player", Vector2.zero));
            Assert.False(animator.GetBool("Destroy"));
            Assert.True(solid.enabled);
            // A Bomb-tagged blast sets Destroy, plays the VFX and turns off both the solid
            // collider and the damage area.
            go.SendMessage("TakeDamage", Blast("Bomb", Vector2.zero));
            Assert.True(animator.GetBool("Destroy") && vfx.isPlaying);
            Assert.False(solid.enabled || area.enabled);
        }

        [Fact]
        public void Dig_spot_is_dug_by_a_bomb_on_its_four_tiles_only()
        {
            Playing();
            Map(12, 12);
            // The dig spot's trigger sits at (3 Tile, 3 Tile); the blasts below fall at tile
            // centres near it or far from it.
            GameObject go = Trigger("Dig", new Vector2(3 * Tile, 3 * Tile), Vector2.one);
            var sprite = W.Child(go, "Sprite", true, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            var sfx = W.Child(go, "SFX", true, typeof(AudioSource)).GetComponent<AudioSource>();
            W.Child(go, "VFX", true, typeof(ParticleSystem));
            var dig = go.AddComponent<DiggingZone>();
            dig.diggedChunk = new[] { W.Picture() };
            dig.debris = new Debris[0];
            dig.onDigging = W.Clip();
            int dug = 0;
            dig.unityEvent = new UnityEvent();
            dig.unityEvent.AddListener(() => dug++);
            go.SetActive(true);
            Engine.Frame();

            // A bomb far off at Center(6, 6) and a Player blast on the spot both leave the count
            // at 0.
            go.SendMessage("TakeDamage", Blast("Bomb", Center(6, 6)));
            go.SendMessage("TakeDamage", Blast("Player", Center(3, 3)));
            Assert.Equal(0, dug);
            // A bomb at Center(3, 3) digs once: the event fires, the sprite becomes the dug chunk
            // and the sound plays.
            go.SendMessage("TakeDamage", Blast("Bomb", Center(3, 3)));
            Assert.Equal(1, dug);
            Assert.Same(dig.diggedChunk[0], sprite.sprite);
            Assert.True(sfx.isPlaying);
            // A further bomb at Center(2, 2) leaves the count at 1.
            go.SendMessage("TakeDamage", Blast("Bomb", Center(2, 2)));
            Assert.Equal(1, dug);
        }

        [Fact]
        public void Collapsing_floor_breaks_then_turns_its_tiles_to_void()
        {
            Playing();
            // Map returns the object holding the TileManager, which is read back to see which tile
            // ids changed.
            var tiles = Map(12, 12).GetComponent<CrossingSouls.TileDev.TileManager>();
            GameObject go = W.Child(null, "Floor", false);
            go.transform.position = new Vector2(4 * Tile, 4 * Tile);
            W.Drawn(go, W.Picture(128));
            var animator = go.AddComponent<Animator>();
            var floor = go.AddComponent<DestroyFloor>();
            W.Set(floor, "destructionTime", 0.5f);
            go.SetActive(true);

            // Destroy first sets Break while the tile under the floor keeps FloorId; the tiles
            // change only after destructionTime.
            floor.Destroy();
            Engine.Frame();
            Assert.True(animator.GetBool("Break"));
            Assert.Equal(FloorId, tiles.GetTile(4, 4).GetID(0));
            // The 40 frames must cover the 0.5-second destructionTime; then Destroy is set and the
            // four tiles (4, 4) to (5, 5) read -1, while neighbours such as (6, 5) and (3, 4) keep
            // FloorId.
            Engine.Frames(40);
            Assert.True(animator.GetBool("Destroy"));
            foreach (var (x, y) in new[] { (4, 4), (5, 4), (4, 5), (5, 5) })
                Assert.Equal(-1, tiles.GetTile(x, y).GetID(0));
            Assert.Equal(FloorId, tiles.GetTile(6, 5).GetID(0));
            Assert.Equal(FloorId, tiles.GetTile(3, 4).GetID(0));
        }

        [Fact]
        public void Train_shakes_the_camera_harder_as_it_nears()
        {
            W.GameState(GameManager.States.Playing);
            W.MakeHero(Vector2.zero);
            // The camera shake component is created bare, and the train sets its constant shake.
            var shaker = new GameObject("Camera").AddComponent<ProCamera2DShake>();
            var preset = ScriptableObject.CreateInstance<ConstantShakePreset>();
            // The train starts 10 units below the hero at (0, 0) and moves at speed 6 with no
            // gravity.
            GameObject go = W.Child(null, "Train", false, typeof(Rigidbody2D));
            go.transform.position = new Vector2(0, -10);
            go.GetComponent<Rigidbody2D>().gravityScale = 0;
            var train = go.AddComponent<Train>();
            W.Set(train, "speed", 6f);
            W.Set(train, "shake", preset);
            go.SetActive(true);

            Engine.Frame();
            var shake = (ConstantShakePreset)W.Get(shaker, "m_constant");
            Assert.NotSame(preset, shake);
            // Intensity is compared after rounding to whole numbers: 10 at the 10-unit start.
            Assert.Equal(10f, shake.Intensity, 0);
            Engine.Frames(30);
            // The later y of -4 after about 60 frames at speed 6 shows a frame is a sixtieth of a
            // second, so 30 frames close 3 units; at 7 units the expected intensity is 5 + 50/7,
            // about 12.14, which together with 10 at 10 units fits 5 + 50 / distance.
            Assert.Equal(5 + 50f / 7, shake.Intensity, 0);
            // During a cutscene the intensity holds at its last value while the train keeps
            // moving, reaching y = -4.
            W.GameState(GameManager.States.InGameCutscene);
            Engine.Frames(30);
            Assert.Equal(5 + 50f / 7, shake.Intensity, 0);
            Assert.Equal(-4, go.transform.position.y, 0);
            W.GameState(GameManager.States.Playing);
            go.transform.position = new Vector2(0, 60);
            Engine.Frames(30);
            Assert.Null(W.Get(shaker, "m_constant")); // out of reach, the shake fades out and stops
        }
    }
}
