/*
 * Saves a level's persistent objects to a slot, returns to the main menu, presses Continue and
 * checks that each object comes back in its saved state. Objects builds a chest, a breakable vase,
 * a wall, a dig spot, a wardrobe and an ambush area. Each is built inactive with the children and
 * components the test reads, gets its id, and all are switched on at the end. Objects is handed to
 * SaveKit.Boot as the level's content, so the Continue load builds the same objects again. The
 * test writes the saved fields by reflection, saves through Lua, then asserts animator states,
 * colliders, sprites and the dig event count.
 */
using System;
using CrossingSouls;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using static Tests.Start.StartTests;
using static Parts;

namespace Tests.Save
{
    /// <summary>The objects saved with a scene (chest, breakables, wall, dig spot, furniture, area spawn) through a slot and Continue.</summary>
    public class SceneSaveTests : EngineTest
    {
        /// <summary>
        /// Counts calls of the dig spot's UnityEvent; it is static so the count survives rebuilding
        /// the level, and it is zeroed just before Continue.
        /// </summary>
        static int _dugEvents;

        // A scene object as the level holds it: inactive while built, world position with Shadow and Sprite, its children.
        static GameObject Thing(string name, Vector2 at, params string[] children)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            Child(go, "Shadow");
            Child(go, "Sprite").AddComponent<SpriteRenderer>();
            go.AddComponent<ObjectWorldPosition>();
            foreach (var child in children) Child(go, child);
            return go;
        }

        /// <summary>
        /// Transform.Find gives null for a missing child, so this throws unless the child was made
        /// by Thing.
        /// </summary>
        static C Part<C>(GameObject go, string child) where C : Component { return go.transform.Find(child).gameObject.AddComponent<C>(); }

        // The saved component with its animator and unique id (set before it wakes, as the scene holds it).
        static T Id<T>(GameObject go, string id) where T : Component
        {
            // The Animator sits on the same object as the saved component; In reads the restored
            // states from it.
            go.AddComponent<Animator>();
            var c = go.AddComponent<T>();
            SaveKit.Set(c, "_uniqueID", id);
            return c;
        }

        // The level's saved objects, as its scene asset holds them.
        static void Objects()
        {
            var chest = Thing("Coffer", new Vector2(2, 2), "InteractiveArea", "Collider");
            Part<CircleCollider2D>(chest, "InteractiveArea").isTrigger = true;
            Id<Coffer>(chest, "coffer-1");

            var vase = Thing("Vase", new Vector2(4, 2), "SFX", "Collider");
            Child(vase.transform.Find("SFX").gameObject, "Audio FX").AddComponent<AudioSource>();
            Part<BoxCollider2D>(vase, "Collider");
            var breakable = Id<DestructibleObject>(vase, "vase-1");
            SaveKit.Set(breakable, "hitsToDestroy", 3);
            // An empty array of the private nested HitDebris type, built through reflection
            // because the test cannot name the type.
            SaveKit.Set(breakable, "hitDebris", Array.CreateInstance(typeof(DestructibleObject).GetNestedType("HitDebris", System.Reflection.BindingFlags.NonPublic), 0));

            var wall = Thing("Wall", new Vector2(6, 2), "Collider", "DamageArea", "VFX");
            Part<BoxCollider2D>(wall, "Collider");
            Part<BoxCollider2D>(wall, "DamageArea");
            Part<ParticleSystem>(wall, "VFX");
            Id<DestructibleWall>(wall, "wall-1").debris = new Debris[0];

            var dig = Thing("Dig", new Vector2(8, 2), "SFX", "VFX");
            Part<AudioSource>(dig, "SFX");
            Part<ParticleSystem>(dig, "VFX");
            var zone = Id<DiggingZone>(dig, "dig-1");
            zone.debris = new Debris[0];
            // Two chunk sprites: the saved _chunkIndex of 1 selects the second, and the test later
            // compares it with the Sprite child's renderer.
            zone.diggedChunk = new[] { Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero), Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero) };
            zone.unityEvent = new UnityEvent();
            zone.unityEvent.AddListener(() => _dugEvents++);

            var wardrobe = Thing("Wardrobe", new Vector2(10, 2));
            Id<Furniture>(wardrobe, "wardrobe-1");

            var area = Thing("Ambush", new Vector2(12, 2), "InteractiveArea");
            Part<BoxCollider2D>(area, "InteractiveArea").isTrigger = true;
            var spawn = Thing("Thug", new Vector2(12, 3));
            var spawns = Id<ActivateObjectArea>(area, "ambush-1");
            // The area's list holds only the Thug, which Thing left inactive and which is not in
            // the activation list, so only the restore can switch it on.
            SaveKit.Set(spawns, "Objects", new System.Collections.Generic.List<GameObject> { spawn });
            SaveKit.Set(spawns, "serialized", true);

            // Activated together only after every id and field is set.
            foreach (var go in new[] { chest, vase, wall, dig, wardrobe, area }) go.SetActive(true);
        }

        static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }

        /// <summary>
        /// Looks only at layer 0 of the object's Animator.
        /// </summary>
        internal static bool In(Component c, string state) { return c.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state); }

        [Fact]
        public void Continue_gives_back_the_scene_objects_as_they_were_when_saved()
        {
            SaveKit.Boot(inLevel: Objects);
            NewGameToPlaying();
            Engine.Frames(60);
            SaveKit.Set(Find<Coffer>(), "_isOpened", true);
            SaveKit.Set(Find<DestructibleObject>(), "_hitsReceived", 1);
            SaveKit.Set(Find<DestructibleWall>(), "_isDestroy", true);
            SaveKit.Set(Find<DiggingZone>(), "isDigged", true);
            SaveKit.Set(Find<DiggingZone>(), "_chunkIndex", 1);
            // The wardrobe is switched through its own Active method rather than a field.
            Find<Furniture>().Active();
            SaveKit.Set(Find<ActivateObjectArea>(), "_wasActived", true);
            // Saves slot 0 through the same Lua function the dialogue calls.
            Lua.Run("SaveSlotLua(0)");

            GameManager.SceneController.LoadLevel(global::Boot.MainMenuScene, false, GameManager.States.MainMenu);
            MainMenu();
            _dugEvents = 0;                               // the level is built again: only the restore fires it
            Press(KeyCode.Return);
            // With a save present, Return on the main menu leads to the first level and Playing;
            // the assertion waits for both.
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing && SceneManager.GetActiveScene().name == global::Boot.FirstLevel));
            Engine.Frames(60);

            Assert.True((bool)SaveKit.Get(Find<Coffer>(), "_isOpened"));
            Assert.True(In(Find<Coffer>(), "Opened"));
            // One hit received shows as the animator state "State 1".
            Assert.True(In(Find<DestructibleObject>(), "State 1"));
            var wall = Find<DestructibleWall>();
            Assert.True(In(wall, "Destroyed"));
            Assert.False(wall.transform.Find("Collider").GetComponent<Collider2D>().enabled);
            Assert.False(wall.transform.Find("DamageArea").GetComponent<Collider2D>().enabled);
            var dig = Find<DiggingZone>();
            // Assert.Same needs the very sprite in diggedChunk[1], so the chunk index was restored
            // and not only the dug flag.
            Assert.Same(dig.diggedChunk[1], dig.transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite);
            // Exactly one call: the rebuilt level only fires the event when it restores the dug
            // zone.
            Assert.Equal(1, _dugEvents);
            Assert.True(Find<Furniture>().isActive);
            Assert.True(In(Find<Furniture>(), "OpenDoor"));
            Assert.True(GameObject.Find("Thug") != null && GameObject.Find("Thug").activeSelf);
            // The ambush's trigger stays off after the restore, next to the Thug being active.
            Assert.False(Find<ActivateObjectArea>().transform.Find("InteractiveArea").GetComponent<Collider2D>().enabled);
        }
    }
}
