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
    /// Small builders for the save tests: the managers' object tree as the GameManager prefab holds it,
    /// the scene's SceneInfo and main camera.
    /// </summary>
    static class SaveKit
    {
        /// <summary>Sets a field or auto-property (any access level) the way the inspector or a prefab would.</summary>
        public static void Set(object target, string name, object value) { Inspector.Set(target, name, value); }

        public static object Get(object target, string name) { return Inspector.Get(target, name); }

        /// <summary>
        /// The "Managers/GameManager" prefab's tree (input, camera effects, realm, scenes, dialogue manager with its
        /// Lua registration), booted as the Starter does: Init into the Initializing state.
        /// </summary>
        public static GameManager Managers()
        {
            var root = new GameObject("GameManager");
            Object.DontDestroyOnLoad(root);
            root.SetActive(false);
            root.AddComponent<StateEngine>();
            var gm = root.AddComponent<GameManager>();
            var input = Child(root, "InControl");
            input.AddComponent<UnityEngine.EventSystems.EventSystem>();
            input.AddComponent<InControlManager>();
            input.AddComponent<InControlInputModule>();
            Child(root, "Effects").AddComponent<Colorful.BrightnessContrastGamma>();
            Child(root, "RealmManager").AddComponent<RealmManager>();
            Child(root, "SceneController").AddComponent<SceneController>();
            var dialogue = Child(root, "DialogueManager");
            dialogue.AddComponent<DialogueSystemController>();
            dialogue.AddComponent<CrossingSouls.Quest.QuestTrackerController>();
            dialogue.AddComponent<LuaRegisterFunctionsManager>();
            root.SetActive(true);
            gm.Init(false, GameManager.States.Initializing);
            return gm;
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
        /// The party as PlayerManager.Init leaves it, built plainly: a living and a duat RealmPlayer (world position
        /// with "Shadow", an "InteractiveArea" tagged Player), the living one holding Chris, active. Only the parts the
        /// save code reads are linked; the behaviours that need the rest of the hero are left disabled.
        /// </summary>
        public static PlayerManager Hero(Vector2 at, int level = 0)
        {
            LayerMask.SetLayerName(9, "InteractiveArea");
            var pmGo = new GameObject("PlayerManager");
            Object.DontDestroyOnLoad(pmGo);
            var pm = pmGo.AddComponent<PlayerManager>();
            pm.enabled = false;
            var living = Realm(pmGo, "LivingCharacter", Realms.Living, at, level);
            var duat = Realm(pmGo, "DuatCharacters", Realms.Duat, at, level);
            Set(pm, "_livingCharacters", living);
            Set(pm, "_duatCharacters", duat);

            var ch = Character(living, CharacterNames.Chris);
            Set(living, "_availableCharacters", new List<CharacterManager> { ch });
            Set(duat, "_availableCharacters", new List<CharacterManager>());
            Set(pm, "_activeCharacter", ch);
            return pm;
        }

        /// <summary>A hero of the realm's party: its animator, controller and health (3 hearts, 75 of them left... as set).</summary>
        public static CharacterManager Character(RealmPlayer realm, CharacterNames name, float health = 2.5f)
        {
            var chGo = Child(realm.gameObject, name.ToString());
            chGo.SetActive(false);
            var ch = chGo.AddComponent<CharacterManager>();
            Set(ch, "name", name);
            var animator = chGo.AddComponent<Animator>();
            var controller = new RuntimeAnimatorController();
            controller.name = name + " AC";
            animator.runtimeAnimatorController = controller;
            var anim = chGo.AddComponent<ChrisAnimation>();
            anim.enabled = false;
            var move = Child(chGo, "Controller").AddComponent<ChrisController>();
            move.enabled = false;
            move.movementSpeed = 4f;
            var hp = Child(chGo, "Health").AddComponent<CharacterHealth>();
            hp.enabled = false;
            Set(hp, "_totalHealth", 3f);
            Set(hp, "_currentHealth", health);
            Set(ch, "Parent", realm);
            Set(ch, "CharacterController", move);
            Set(ch, "CharacterHealth", hp);
            Set(ch, "CharacterAnimation", anim);
            chGo.SetActive(true);
            return ch;
        }

        static RealmPlayer Realm(GameObject pm, string name, Realms realm, Vector2 at, int level)
        {
            var go = Child(pm, name);
            go.transform.position = at;
            Child(go, "Shadow");
            var area = Child(go, "InteractiveArea");
            area.tag = "Player";
            area.layer = LayerMask.NameToLayer("InteractiveArea");
            var box = area.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.5f, 0.5f);
            var pwp = go.AddComponent<PlayerWorldPosition>();
            Set(pwp, "_currentLevel", level);
            Set(pwp, "_shadowLevel", level);
            var rp = go.AddComponent<RealmPlayer>();
            rp.enabled = false;
            rp.Realm = realm;
            Set(rp, "PlayerWorldPosition", pwp);
            Set(rp, "InteractiveArea", box);
            return rp;
        }

        /// <summary>
        /// A game in play in scene "Street" (chapter 1): the managers, the party at `at`, the host's GUI and HUD, a loaded
        /// dialogue database "Chapter1" (a variable, a quest, a conversation), and the game's Lua functions registered
        /// as ConfigureGame does.
        /// </summary>
        public static PlayerManager Game(Vector2 at)
        {
            global::Boot.Prepare(); // the host's GUI and HUD prefabs
            Managers();
            var hero = Hero(at);
            Scene("Street", () => SceneObjects(1));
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
