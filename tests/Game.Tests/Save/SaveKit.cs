using System;
using System.Collections.Generic;
using InControl;
using MonsterLove.StateMachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using CrossingSouls;
using CrossingSouls.Player;
using Object = UnityEngine.Object;
using static Parts;

namespace Tests.Save
{
    /// <summary>
    /// Small builders for the save tests: the host's managers and party, the scene's SceneInfo and main camera, and
    /// the booted game.
    /// </summary>
    static class SaveKit
    {
        /// <summary>Sets a field or auto-property (any access level) the way the inspector or a prefab would.</summary>
        public static void Set(object target, string name, object value) { Inspector.Set(target, name, value); }

        public static object Get(object target, string name) { return Inspector.Get(target, name); }

        /// <summary>The host's "Managers/GameManager" prefab, booted as the Starter does: Init into the Initializing state.</summary>
        public static GameManager Managers()
        {
            global::Boot.Prepare();
            GameManager.Instance.Init(false, GameManager.States.Initializing);
            return GameManager.Instance;
        }

        /// <summary>The scene's SceneInfo and its main camera.</summary>
        public static SceneInfo SceneObjects(int chapter)
        {
            var info = new GameObject("SceneInfo").AddComponent<SceneInfo>();
            info.chapterNum = chapter;
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            return info;
        }

        /// <summary>Gives the scene a builder (its asset), loads it and runs the frame that finishes the load.</summary>
        public static void Scene(string name, Action build)
        {
            Engine.SceneBuilders[name] = build;
            UnityEngine.SceneManagement.SceneManager.LoadScene(name);
            Engine.Frame();
        }

        /// <summary>
        /// The host's party as PlayerManager.Init builds it from a config of Chris alone, his shadow at `at`, 2.5 of
        /// his 3 hearts left.
        /// </summary>
        public static PlayerManager Hero(Vector2 at)
        {
            global::Boot.Prepare();
            var config = ScriptableObject.CreateInstance<PlayerManagerConfig>();
            config.livingCharacters = new List<CharacterConfig> { new CharacterConfig(CharacterNames.Chris, true, true, true) };
            config.duatCharacters = new List<CharacterConfig>();
            var pm = PlayerManager.Instance;
            pm.Init(config);
            pm.ActiveCharacter.Parent.transform.position = new Vector3(at.x, at.y + 0.2f, 0f);
            Set(pm.ActiveCharacter.CharacterHealth, "_currentHealth", 2.5f);
            return pm;
        }

        /// <summary>
        /// A game in play in scene "Street" (chapter 1, a tile map): the managers, the party at `at`, the host's GUI and HUD, a loaded
        /// dialogue database "Chapter1" (a variable, a quest, a conversation), and the game's Lua functions registered
        /// as ConfigureGame does.
        /// </summary>
        public static PlayerManager Game(Vector2 at)
        {
            global::Boot.Prepare(); // the host's GUI and HUD prefabs
            Managers();
            var hero = Hero(at);
            Scene("Street", () => { SceneObjects(1); Tests.Hero.HeroWorld.Map(); });
            var db = ScriptableObject.CreateInstance<DialogueDatabase>();
            db.name = "Chapter1";
            db.variables.Add(new Variable(1, "MetKevin", "false", FieldType.Boolean));
            db.variables.Add(new Variable(2, "Coins", "0", FieldType.Number));
            var quest = new Asset(1, "LT_01_TheGang");
            Field.SetValue(quest.fields, "State", "unassigned");
            Field.SetValue(quest.fields, "Is Item", "false", FieldType.Boolean);
            db.items.Add(quest);
            var conv = new Conversation { id = 1 };
            conv.Title = "Checkpoint";
            db.conversations.Add(conv);
            Engine.Assets["DialogueDatabases/Chapter1"] = db;
            DialogueManager.AddDatabase(db);
            GameManager.DialogueSystem.GetComponent<LuaRegisterFunctionsManager>().Registration();
            return hero;
        }

        /// <summary>The game state as the boot's earlier state changes left it (the state's Enter has run before).</summary>
        public static void State(GameManager.States state)
        {
            Set(Get(GameManager.Instance, "_stateEngine"), "_current", state);
        }

        /// <summary>The game as ConfigureGame leaves it (its parts built by the kit), so that state changes skip configuring.</summary>
        public static void Configured()
        {
            Set(GameManager.Instance, "_GameConfigured", true);
        }

        // ------------------------------------------------------------ the booted game (the host's start)

        /// <summary>
        /// The host's boot, its heroes given three hearts, to the main menu; `inLevel` adds to the first level's scene.
        /// </summary>
        public static void Boot(Action inLevel = null)
        {
            Start.StartTests.BootToMainMenu(() =>
            {
                var level = Engine.SceneBuilders[global::Boot.FirstLevel];
                Engine.SceneBuilders[global::Boot.FirstLevel] = () =>
                {
                    level();
                    if (inLevel != null) inLevel();
                };
                var characters = (GameObject)Engine.Assets["Characters/Player/Characters"];
                foreach (var hp in characters.GetComponentsInChildren<CharacterHealth>(true))
                    Set(hp, "_totalHealth", 3f);
            });
        }

        /// <summary>The booted game (Boot), saved in the given slots in its first level, back at the main menu.</summary>
        public static MainMenuController SavedAtMainMenu(params int[] slots)
        {
            Boot();
            Start.StartTests.NewGameToPlaying();
            foreach (int slot in slots) Lua.Run("SaveSlotLua(" + slot + ")");
            Engine.Frames(300); // the level's load ends
            GameManager.SceneController.LoadLevel(global::Boot.MainMenuScene, false, GameManager.States.MainMenu);
            return Start.StartTests.MainMenu();
        }
    }
}
