/*
 * Tests pushable blocks and Charlie's slingshot. Both are built by hand from GameObjects with a
 * Shadow, a Sprite, a trigger InteractiveArea and an ObjectWorldPosition. BlockMap grows the map's
 * tile infos so a block can stamp a wall tile under itself. Each test places a hero next to the
 * object, holds the interact or aim input, and checks the hero's state and animator flags together
 * with the object's position and the tiles it marks. ClimbTests.Prompt provides the interaction
 * prompt that the slingshot test inspects.
 */
using CrossingSouls;
using CrossingSouls.HazardsV2;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using tk2dRuntime.TileMap;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;
using static Parts;

namespace Tests.Hero
{
    public class PushTests : EngineTest
    {
        const int Area = 10;                                              // the "InteractiveArea" layer

        /// <summary>A map whose tile set has the wall tile (51) that pushable blocks stamp under themselves.</summary>
        static TileManager BlockMap()
        {
            // The tile info array grows to 52 entries so that index 51 exists. CopyTo keeps every
            // existing entry at its index and throws if the map already has more than 52; only
            // entry 51 is replaced, with a Wall info.
            var tm = Map();
            var infos = new TileInfo[52];
            tm.Map.data.tileInfo.CopyTo(infos, 0);
            infos[51] = new TileInfo { stringVal = "Wall", intVal = 0 };
            tm.Map.data.tileInfo = infos;
            return tm;
        }

        /// <summary>A one-tile pushable block with its lower left corner on tile (x, y), as its prefab holds it.</summary>
        static PushableObject Block(int x, int y, GameObject rope = null)
        {
            // The object stays inactive while its children and components are added, so the
            // components' Awake and OnEnable run only at SetActive(true), once every field and
            // child is in place.
            var go = new GameObject("Block" + x + y);
            go.SetActive(false);
            go.tag = "Pushable";
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            Child(go, "Shadow").AddComponent<SpriteRenderer>();
            var sprite = Child(go, "Sprite");
            // An optional rope is parented under Sprite with its local position kept; the
            // slingshot uses this for its totems.
            if (rope != null) rope.transform.SetParent(sprite.transform, false);
            var area = Child(go, "InteractiveArea");
            area.tag = "Pushable";
            area.layer = Area;
            var box = area.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            // Offsetting the trigger by half a tile centres its 0.9 box on the block's tile,
            // because the block's position is the tile's lower left corner.
            box.offset = new Vector2(T / 2, T / 2);
            box.size = new Vector2(0.9f, 0.9f);
            Child(go, "SFX").AddComponent<AudioSource>();
            go.AddComponent<ObjectWorldPosition>();
            var block = go.AddComponent<PushableObject>();
            // The private fields are written through Set: the block is single-tile, and its name
            // serves as its unique ID.
            Set(block, "_type", PushableObject.PushableType.Single);
            Set(block, "_uniqueID", go.name);
            go.transform.position = new Vector3(x * T, y * T, 0);
            go.SetActive(true);
            return block;
        }

        [Fact]
        public void BigJoeGrabsABlockPushesItOneTileAndLetsGo()
        {
            Game();
            var tm = BlockMap();
            ClimbTests.Prompt();
            var joe = HeroWorld.Hero(Cell(5, 3), CharacterNames.BigJoe);
            var block = Block(6, 3);
            // After two frames the block has marked its own tile as a wall and reports that it can
            // be interacted with.
            Engine.Frames(2);
            Assert.Equal(TileType.Wall, tm.GetTile(6, 3).GetTileType(0));           // the block stands on its tile
            Assert.True(block.canInteract);

            // Holding E grabs the block: Joe enters Special with the Pushing flag set. He stands
            // 0.08 further right than the plain wall stop, 6 * T - 0.24, in the walking test.
            Engine.SetKey(KeyCode.E, true);
            Engine.Frames(2);
            Assert.Equal(CSCharacterController.States.Special, joe.CharacterController.State);
            Assert.True(joe.CharacterAnimation.Animator.GetBool("Pushing"));
            Assert.Equal(6 * T - 0.24f + 0.08f, joe.Parent.CSRigidbody.CurrentPosition.x, 3);   // beside the block

            // A 10-frame push right followed by 60 frames moves the block exactly one tile, to
            // column 7. The wall mark moves with it, the old tile turns back to floor, and Joe
            // keeps the same offset from the block.
            Engine.SetKey(KeyCode.D, true);
            Engine.Frames(10);
            Engine.SetKey(KeyCode.D, false);
            Engine.Frames(60);
            Assert.Equal(7 * T, block.transform.position.x, 3);
            Assert.Equal(TileType.Wall, tm.GetTile(7, 3).GetTileType(0));
            Assert.Equal(TileType.Floor, tm.GetTile(6, 3).GetTileType(0));
            Assert.Equal(7 * T - 0.24f + 0.08f, joe.Parent.CSRigidbody.CurrentPosition.x, 2);

            Engine.SetKey(KeyCode.E, false);                                   // lets go
            Engine.Frames(2);
            Assert.Equal(CSCharacterController.States.Grounded, joe.CharacterController.State);
            Assert.False(joe.CharacterAnimation.Animator.GetBool("Pushing"));
        }

        [Fact]
        public void BigJoeBelowABlockPushesItUpOntoFloorButNotIntoAWall()
        {
            Game();
            // A wall at (6, 5) sits two rows above the block at (6, 3), with Joe below the block
            // at (6, 2).
            BlockMap().Map.SetTile(6, 5, 0, Wall);
            ClimbTests.Prompt();
            HeroWorld.Hero(Cell(6, 2), CharacterNames.BigJoe);
            var block = Block(6, 3);
            Engine.Frames(2);
            Engine.SetKey(KeyCode.E, true);
            Engine.Frames(2);
            foreach (int y in new[] { 4, 4 })                                  // onto free floor, then not into the wall
            {
                // Each round is a 10-frame push up followed by a 60-frame wait. The first round
                // moves the block to row 4; the second is refused because row 5 is a wall, so row
                // 4 is expected both times.
                Engine.SetKey(KeyCode.W, true);
                Engine.Frames(10);
                Engine.SetKey(KeyCode.W, false);
                Engine.Frames(60);
                Assert.Equal(y * T, block.transform.position.y, 3);
            }
        }

        [Fact]
        public void CharlieHooksToTheSlingshotAndAWellTimedLaunchLandsOnTheMark()
        {
            Game();
            BlockMap();
            var prompt = ClimbTests.Prompt();
            var charlie = HeroWorld.Hero(Cell(6, 2), CharacterNames.Charlie);
            // Two inactive ropes are hung under the totems' sprites. The slingshot is assembled
            // inactive like the blocks and activated once its totems, travel time and pointer
            // speed are set.
            var ropes = new[] { new GameObject("Rope"), new GameObject("Rope") };
            ropes[0].SetActive(false);
            ropes[1].SetActive(false);
            var go = new GameObject("Slingshot");
            go.SetActive(false);
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            Child(go, "Shadow").AddComponent<SpriteRenderer>();
            Child(go, "Sprite");
            // The landing point is tile (6, 8), five rows above the take-off row 3.
            Child(go, "LandingPosition").transform.position = new Vector3(6 * T, 8 * T);
            Child(go, "InteractiveArea").AddComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<ObjectWorldPosition>();
            var sling = go.AddComponent<Slingshot>();
            sling.totem1 = Block(4, 3, ropes[0]).GetComponent<ObjectWorldPosition>();
            sling.totem2 = Block(8, 3, ropes[1]).GetComponent<ObjectWorldPosition>();
            sling.travelingTime = 1f;
            sling.pointerSpeed = 1f;
            go.SetActive(true);
            Engine.Frames(2);
            // The take-off point is (6 * T, 3 * T), midway between the totems at columns 4 and 8,
            // and the prompt's private _current is the slingshot.
            Assert.True(Vector2.Distance(new Vector2(6 * T, 3 * T), sling.takeoffPosition) < 1e-4f);
            Assert.Same(sling, Get<object>(prompt, "_current"));

            Engine.SetMouseButton(1, true);                                  // hold Aim
            Engine.Frames(2);
            // Holding aim hooks Charlie: his state is Special, both ropes are shown, he is moved
            // onto the take-off point, and the HookToSlingshot flag is set.
            Assert.Equal(CSCharacterController.States.Special, charlie.CharacterController.State);
            Assert.True(ropes[0].activeSelf && ropes[1].activeSelf);
            Assert.True(Vector2.Distance(sling.takeoffPosition, charlie.Parent.CSRigidbody.CurrentPosition) < 1e-4f);
            Assert.True(charlie.CharacterAnimation.Animator.GetBool("HookToSlingshot"));
            var hook = charlie.transform.Find("Sprite/Slingshot Canvas").GetComponent<CharlieHook>();
            // Frames run until the pointer is within 10 units of the slider on the hook canvas,
            // capped at 300 so the loop ends even if they never meet.
            for (int i = 0; i < 300 && Mathf.Abs(hook.slider.anchoredPosition.x - hook.pointer.anchoredPosition.x) > 10f; i++)
                Engine.Frame();                                              // the player waits for the pointer
            // A one-frame Space press launches Charlie: the Slingshot clip starts while the first
            // rope is still shown, and the rope is gone 10 frames later.
            Engine.SetKey(KeyCode.Space, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.Space, false);
            Assert.True(charlie.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Slingshot"));
            Assert.True(ropes[0].activeSelf);
            Engine.Frames(10);                                               // the clip's take-off event
            Assert.False(ropes[0].activeSelf);
            // Frames run until Charlie leaves Special, for at most 120. He must then be Grounded,
            // with y at the landing row 8 * T to one decimal.
            for (int i = 0; i < 120 && charlie.CharacterController.State == CSCharacterController.States.Special; i++)
                Engine.Frame();
            Engine.SetMouseButton(1, false);
            Assert.Equal(CSCharacterController.States.Grounded, charlie.CharacterController.State);
            Assert.Equal(8 * T, charlie.Parent.CSRigidbody.CurrentPosition.y, 1);
        }
    }
}
