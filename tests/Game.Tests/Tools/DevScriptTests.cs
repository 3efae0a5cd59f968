/*
 * Runs the developers' test scripts the way their scenes hold them. RunTest dumps the dialogue
 * state as Lua to a file after a delay. PathfindingAgent asks for a path around a wall when Space
 * is pressed. MoveWithRigidbody moves an object with the keys and stops and slides at a wall.
 * TilingTest scrolls its own copy of the material and fits the sprite to its size. Each test
 * builds only the objects the script reads and drives time with Engine frames, 60 to a second.
 */
using System.IO;
using System.Reflection;
using PixelCrushers.DialogueSystem;
using Tests.Dialogue;
using UnityEngine;
using Xunit;
using EnemyWorld = Tests.Enemies.World;

namespace Tests.Tools
{
    /// <summary>The developers' test scripts, run on objects as their test scenes hold them.</summary>
    public class DevScriptTests : EngineTest
    {
        [Fact]
        public void RunTestDumpsTheDialogueStateAsLuaToItsFileAfterFiveSeconds()
        {
            DialogueKit.Game(GameManager.States.Playing);
            var db = DialogueKit.Database("Town");
            Field.SetValue(DialogueKit.Conversation(db, 90, "Kevin/Talk").fields, "Count", "3", FieldType.Number);
            DialogueKit.Quest(db, 5, "Bike", "active");
            DialogueManager.AddDatabase(db);
            DialogueLua.SetVariable("Gold", 12);
            DialogueLua.SetVariable("Nick", "Big \"J\"");
            new GameObject("Dev").AddComponent<RunTest>();
            // 240 frames are 4 seconds, so the file must not exist yet; 70 more frames take the
            // run past 5 seconds, and then the file is there.
            Engine.Frames(240);
            string file = Path.Combine(DataPath, "__.txt");
            Assert.False(File.Exists(file));
            Engine.Frames(70);
            string dump = File.ReadAllText(file);
            // The conversation's number field is written without quotes and each assignment ends
            // in a semicolon and a space.
            Assert.Contains("Conversation[90].Count = 3; ", dump);
            Assert.Contains("Item[\"Bike\"].State = \"active\"; ", dump);
            Assert.Contains("Variable[\"Gold\"] = 12; ", dump);
            // Quotes inside a string value come out escaped with backslashes inside the Lua
            // string.
            Assert.Contains("Variable[\"Nick\"] = \"Big \\\"J\\\"\"; ", dump);
        }

        [Fact]
        public void PathfindingAgentAsksForAPathAroundTheWallToItsTargetOnSpace()
        {
            // An 8 by 8 map with wall cells in column 3, rows 0 to 3; start and target are both on
            // row 0, so any path has to pass above row 3.
            var map = EnemyWorld.Map(8, 8, (3, 0), (3, 1), (3, 2), (3, 3));
            EnemyWorld.PathGrid(map);
            var agent = new GameObject("Agent").AddComponent<PathfindingAgent>();
            agent.transform.position = EnemyWorld.Center(0, 0);
            agent.target = new GameObject("Target").transform;
            agent.target.position = EnemyWorld.Center(6, 0);
            Engine.Frame();

            Start.StartTests.Press(KeyCode.Space);
            Engine.Frames(4);
            // Reads the agent's private path field after the request has had four frames.
            var path = (Vector2[])Inspector.Get(agent, "path");
            Assert.True(Vector2.Distance(EnemyWorld.Center(6, 0), path[path.Length - 1]) < .01f);
            Assert.Contains(path, p => p.y > EnemyWorld.Center(0, 3).y); // over the wall's top
        }

        [Fact]
        public void MoveWithRigidbodyWalksWithTheLeftStickStopsAtAWallAndSlidesAlongIt()
        {
            Start.StartTests.NewGame();
            var wall = new GameObject("Wall");
            // Layer 30 matches the mover's collision mask 1 << 30 set below.
            wall.layer = 30;
            wall.transform.position = new Vector3(4f, 2f, 0f);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(1f, 6f);
            var probe = new GameObject("Probe");
            probe.SetActive(false);
            probe.transform.position = new Vector3(2f, 2f, 0f);
            var shadow = new GameObject("Shadow").transform;
            shadow.SetParent(probe.transform, false);
            // The shadow child sits 0.3 below the probe's origin.
            shadow.localPosition = new Vector3(0f, -0.3f, 0f);
            var mover = probe.AddComponent<MoveWithRigidbody>();
            mover.speed = 2f;
            mover.radius = 0.2f;
            mover.collisionLayer = 1 << 30;
            probe.SetActive(true);

            Engine.SetKey(KeyCode.D, true);
            Engine.Frames(90);
            float x = probe.transform.position.x;
            Assert.InRange(x, 3.2f, 3.3f); // stopped short of the wall's face (3.5) by the radius
            Engine.SetKey(KeyCode.W, true);
            Engine.Frames(30);
            Engine.SetKey(KeyCode.D, false);
            Engine.SetKey(KeyCode.W, false);
            // Holding W on top of D leaves x unchanged to three decimals, so the probe moved only
            // along the wall.
            Assert.Equal(x, probe.transform.position.x, 3);
            Assert.True(probe.transform.position.y > 2.5f); // slid up along the wall
        }

        [Fact]
        public void TilingTestScrollsItsOwnCopyOfTheMaterialAndTilesTheSpriteToItsSize()
        {
            var go = new GameObject("Water");
            go.SetActive(false);
            var shared = new Material(Shader.Find("Sprites/Default"));
            var sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
            sprite.transform.SetParent(go.transform, false);
            sprite.sharedMaterial = shared;
            var tiling = go.AddComponent<TilingTest>();
            tiling.speed = new Vector2(1f, 0.5f);
            go.SetActive(true);

            // After 60 frames, or one second, a speed of (1, 0.5) gives offsets of 1 and 0.5,
            // compared to one decimal.
            Engine.Frames(60);
            Material own = sprite.sharedMaterial;
            // The sprite now holds a copy, so the shared original material is never scrolled.
            Assert.NotSame(shared, own);
            Assert.Equal(1f, own.GetFloat("_OffsetX"), 1);
            Assert.Equal(0.5f, own.GetFloat("_OffsetY"), 1);

            tiling.size = new Vector2(0.5f, 3f); // edited in the inspector: the editor sends OnValidate
            // OnValidate is private and only the editor calls it, so it is invoked through
            // reflection.
            typeof(TilingTest).GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tiling, null);
            // The x of 0.5 comes back as 1; the sprite's scale and the material's Y tiling follow
            // the size of (1, 3).
            Assert.Equal(new Vector2(1f, 3f), tiling.size);
            Assert.Equal(new Vector3(1f, 3f, 1f), sprite.transform.localScale);
            Assert.Equal(3f, own.GetFloat("_TilingY"));
        }
    }
}
