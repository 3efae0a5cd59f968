using System;
using System.Reflection;
using CrossingSouls;
using CrossingSouls.TileDev;
using MonsterLove.StateMachine;
using Telnoro.PathFinding.Core;
using tk2dRuntime.TileMap;
using UnityEngine;

namespace Tests.Enemies
{
    /// <summary>
    /// Small builders of what a level scene holds for enemies: the game in Playing, a tile map with its
    /// TileManager, the baked path grid, and entities with a shadow (ObjectWorldPosition + CSRigidbody).
    /// </summary>
    static class World
    {
        public const float Tile = 0.64f;
        public const int FloorId = 0, WallId = 1;

        // The boot's part: the host's managers, the GameManager's state machine standing in the state the game is in.
        public static GameManager Playing(GameManager.States state = GameManager.States.Playing)
        {
            var gm = UnityEngine.Object.FindObjectOfType<GameManager>();
            if (gm == null) gm = Tests.Save.SaveKit.Managers();
            var engine = gm.GetComponent<StateEngine>();
            typeof(StateEngine).GetField("_current", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(engine, state);
            return gm;
        }

        // A one-layer map of floor tiles, `walls` cells set to wall, and the TileManager that reads it.
        public static tk2dTileMap Map(int width, int height, params (int x, int y)[] walls)
        {
            var go = new GameObject("TileMap");
            go.SetActive(false);
            var map = go.AddComponent<tk2dTileMap>();
            map.data.tileSize = new Vector3(Tile, Tile, 1f);
            map.data.tileInfo = new[] { new TileInfo { stringVal = "Floor" }, new TileInfo { stringVal = "Wall" } };
            map.Create(width, height, 1);
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    map.SetTile(x, y, 0, FloorId);
            foreach (var w in walls) map.SetTile(w.x, w.y, 0, WallId);
            var tm = go.AddComponent<TileManager>();
            tm.Map = map;
            go.SetActive(true);
            return map;
        }

        // The pathfinding object as the level holds it, its grid baked from the map (the editor's part).
        public static GridMap PathGrid(tk2dTileMap map, int unWalkableMask = 0)
        {
            var go = new GameObject("Pathfinding");
            go.SetActive(false);
            var grid = go.AddComponent<GridMap>();
            grid.map = map;
            grid.unWalkable = unWalkableMask;
            grid.CreateGrid();
            go.AddComponent<PathRequestManager>();
            go.AddComponent<Pathfinder2D>();
            go.SetActive(true);
            return grid;
        }

        public static Vector2 Center(int x, int y) { return new Vector2((x + .5f) * Tile, (y + .5f) * Tile); }

        // An entity prefab's hierarchy: root (ObjectWorldPosition + CSRigidbody + extra components), "Shadow" with
        // its sprite and "Shadow/Collider", "Sprite". Its feet stand at `at`. Inactive: the caller activates it.
        public static GameObject Entity(string name, Vector2 at, int layer = 0, params Type[] components)
        {
            var root = new GameObject(name);
            root.SetActive(false);
            root.layer = layer;
            root.transform.position = at;
            var shadow = new GameObject("Shadow");
            shadow.transform.SetParent(root.transform, false);
            shadow.AddComponent<SpriteRenderer>();
            var col = new GameObject("Collider");
            col.layer = layer;
            col.transform.SetParent(shadow.transform, false);
            col.AddComponent<CircleCollider2D>().radius = .1f;
            var sprite = new GameObject("Sprite");
            sprite.transform.SetParent(root.transform, false);
            sprite.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            root.AddComponent<ObjectWorldPosition>();
            root.AddComponent<CSRigidbody>();
            root.GetComponent<Rigidbody2D>().isKinematic = true; // CSRigidbody does the moving
            foreach (var t in components) root.AddComponent(t);
            return root;
        }

        // A shooting enemy prefab's animator controller: Idle, Aim (tagged Preparation) while "Attacking", Shoot on the
        // "Attack" trigger from any state, its clip's "Shoot" event at 0.2 s, then Recover (tagged Recuperation) at its end,
        // back to Idle once "Attacking" is off.
        public static RuntimeAnimatorController ShooterController()
        {
            var shoot = new AnimationClip { name = "Shoot", length = .5f };
            shoot.AddEvent(new AnimationEvent { functionName = "MeaningfulEvent", stringParameter = "Shoot", time = .2f });
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            controller.AddState("Aim", new AnimationClip { name = "Aim", length = .3f }, "Preparation");
            controller.AddState("Shoot", shoot);
            controller.AddState("Recover", new AnimationClip { name = "Recover", length = .2f }, "Recuperation");
            controller.AddTransition("Idle", "Aim", "Attacking", true);
            controller.AddTransition(null, "Shoot", "Attack", true);
            controller.AddExitTransition("Shoot", "Recover");
            controller.AddTransition("Recover", "Idle", "Attacking", false);
            return controller;
        }

        // A new inactive object (a prefab template, or a part set up before it wakes), under `parent` if given.
        public static GameObject Off(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        // A new child object of `parent` with one component.
        public static T Part<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }
    }
}
