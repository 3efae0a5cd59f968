using System;
using System.Collections.Generic;
using System.Reflection;
using InControl;
using MonsterLove.StateMachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;
using CrossingSouls;
using CrossingSouls.Player;
using Object = UnityEngine.Object;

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

        /// <summary>
        /// The party bar of the "UI/HUD" prefab: an icon slot per hero (Icon, health slider, border, background) and
        /// the living and duat portraits (name, energy slider with its white fill, six hearts).
        /// </summary>
        public static PlayersHUD PartyHud()
        {
            var players = HUDController.PlayersHUD;
            var slots = new List<PlayerSlotHUD>();
            foreach (CharacterNames n in Enum.GetValues(typeof(CharacterNames)))
            {
                if (n == CharacterNames.NULL) continue;
                var go = Child(players.gameObject, n.ToString());
                go.AddComponent<RectTransform>();
                var s = go.AddComponent<PlayerSlotHUD>();
                s.name = n;
                Child(go, "Icon").AddComponent<Image>();
                s.healthSlider = Child(go, "Health").AddComponent<Slider>();
                s.selectedBorder = Child(go, "Border").AddComponent<Image>();
                s.disabledBackground = Child(go, "Background").AddComponent<Image>();
                slots.Add(s);
            }
            Set(players, "allIconSlots", slots);
            Set(players, "livingModule", Portrait(players.gameObject, "Living"));
            Set(players, "duatModule", Portrait(players.gameObject, "Duat"));
            return players;
        }

        static BigIcon Portrait(GameObject parent, string name)
        {
            var go = Child(parent, name);
            go.AddComponent<AudioSource>();
            var icon = go.AddComponent<BigIcon>();
            icon.panel = Child(go, "Panel");
            icon.pictureAnimator = Child(go, "Picture").AddComponent<Animator>();
            icon.characterName = Child(go, "Name").AddComponent<Text>();
            icon.energySlider = Child(go, "Energy").AddComponent<Slider>();
            Child(Child(icon.energySlider.gameObject, "FillArea"), "FillWhite").AddComponent<Image>();
            var hearts = Child(go, "Hearts");
            hearts.AddComponent<RectTransform>();
            hearts.SetActive(false);
            icon.heartSlider = hearts.AddComponent<HeartSlider>();
            icon.heartSlider.redHearts = new List<Image>();
            icon.heartSlider.whiteHearts = new List<Image>();
            for (int i = 0; i < 6; i++)
            {
                icon.heartSlider.redHearts.Add(Child(hearts, "Red " + i).AddComponent<Image>());
                icon.heartSlider.whiteHearts.Add(Child(hearts, "White " + i).AddComponent<Image>());
            }
            hearts.SetActive(true);
            return icon;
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
        /// The "UI/GUI" prefab: GUIController with an inventory of four tabs (items, 28 collectibles, diary,
        /// profiles) whose item slots have their icon and quantity children, and a d-pad.
        /// </summary>
        public static GUIController Gui(int items = 4)
        {
            var root = new GameObject("GUI");
            Object.DontDestroyOnLoad(root);
            root.SetActive(false);
            var gui = root.AddComponent<GUIController>();
            var invGo = Child(root, "Inventory");
            invGo.AddComponent<AudioSource>();
            var inv = invGo.AddComponent<InventoryController>();
            inv.panel = Child(invGo, "Panel");
            inv.panel.AddComponent<CanvasGroup>();
            inv.panel.SetActive(false);
            inv.legend = Child(invGo, "Legend").AddComponent<Candlelight.UI.HyperText>();
            inv.tabs = new Tab[]
            {
                ItemTab<ItemTab>(invGo, "Items", items, 2),
                ItemTab<ItemTab>(invGo, "Collections", 28),
                ItemTab<DiaryTab>(invGo, "Diary", 0),
                ItemTab<ProfileTab>(invGo, "Profiles", 0),
            };
            Set(gui, "_inventaryController", inv);
            var dpadGo = Child(root, "Dpad");
            dpadGo.AddComponent<AudioSource>();
            Child(dpadGo, "Panel");
            var dpad = dpadGo.AddComponent<DpadManager>();
            dpad.up = DpadSlot<DpadItemSlot>(dpadGo, "Up", 0);
            dpad.right = DpadSlot<DpadItemSlot>(dpadGo, "Right", 1);
            dpad.left = DpadSlot<DpadItemSlot>(dpadGo, "Left", 2);
            dpad.gold = DpadSlot<DpadKeySlot>(dpadGo, "Gold", items);
            dpad.silver = DpadSlot<DpadKeySlot>(dpadGo, "Silver", items + 1);
            Set(gui, "_dpad", dpad);
            Set(gui, "_popupNotification", Popup(root));
            Set(gui, "_gameOverMenu", GameOver(root));
            root.SetActive(true);
            WakeDpad(dpad);
            return gui;
        }

        static PopupNotification Popup(GameObject gui)
        {
            var go = Child(gui, "Popup");
            go.AddComponent<Animator>();
            go.AddComponent<AudioSource>();
            var popup = go.AddComponent<PopupNotification>();
            popup.icon = Child(go, "Icon").AddComponent<Image>();
            popup.name = Child(go, "Name").AddComponent<Text>();
            popup.description = Child(go, "Description").AddComponent<Text>();
            popup.inventoryBtn = TriggerButton(go, "Inventory");
            popup.acceptBtn = TriggerButton(go, "Accept");
            return popup;
        }

        static GameOverMenu GameOver(GameObject gui)
        {
            var go = Child(gui, "GameOver");
            go.AddComponent<AudioSource>();
            var menu = go.AddComponent<GameOverMenu>();
            menu.panel = Child(go, "Panel");
            menu.gameOverMenu = Child(menu.panel, "Menu");
            TriggerButton(menu.gameOverMenu, "Continue");
            TriggerButton(menu.gameOverMenu, "Exit");
            menu.panel.SetActive(false);
            return menu;
        }

        /// <summary>A button with its EventTrigger holding one (submit) entry, as the prefabs hold them.</summary>
        public static Button TriggerButton(GameObject parent, string name)
        {
            var go = Child(parent, name);
            var trigger = go.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            trigger.triggers.Add(new UnityEngine.EventSystems.EventTrigger.Entry { eventID = UnityEngine.EventSystems.EventTriggerType.Submit });
            return go.AddComponent<Button>();
        }

        static T DpadSlot<T>(GameObject dpad, string name, int itemSlot) where T : Selectable
        {
            var go = Child(dpad, name);
            go.SetActive(false);
            go.AddComponent<Animator>();
            Child(go, "iconImage").AddComponent<Image>();
            Child(go, "quantityText").AddComponent<Text>();
            var slot = go.AddComponent<T>();
            Set(slot, "itemSlotNum", itemSlot);
            return slot;
        }

        /// <summary>Activates the d-pad's slots once the inventory they mirror exists (the prefab's order).</summary>
        static void WakeDpad(DpadManager dpad)
        {
            foreach (var s in new Selectable[] { dpad.up, dpad.right, dpad.left, dpad.gold, dpad.silver }) s.gameObject.SetActive(true);
        }

        static Tab ItemTab<T>(GameObject inv, string name, int slots, int keys = 0) where T : Tab
        {
            var go = Child(inv, name);
            go.AddComponent<AudioSource>();
            var tab = go.AddComponent<T>();
            tab.panel = Child(go, "Panel");
            tab.panel.SetActive(false);
            var button = Child(go, "Button");
            tab.tabButton = button.AddComponent<Button>();
            Child(button, "alertIconImage").AddComponent<Image>();
            tab.slots = new CrossingSouls.GUI.Inventory.Slot[slots + keys];
            for (int i = 0; i < slots + keys; i++)
            {
                var s = Child(tab.panel, "Slot " + i);
                s.SetActive(false);
                s.AddComponent<Image>();
                Child(s, "iconImage").AddComponent<Image>();
                Child(s, "quantityText").AddComponent<Text>();
                Child(s, "alertIconImage").AddComponent<Image>();
                tab.slots[i] = i < slots ? (CrossingSouls.GUI.Inventory.Slot)s.AddComponent<ItemSlot>() : s.AddComponent<KeySlot>();
                tab.slots[i].image = s.GetComponent<Image>();
                s.SetActive(true);
            }
            tab.initSelectable = slots > 0 ? (Selectable)tab.slots[0] : tab.tabButton;
            return tab;
        }

        /// <summary>The "UI/HUD" prefab's event toasts: a panel and the toast prefab (Panel/Image, Panel/Text).</summary>
        public static HUDController Hud()
        {
            var root = new GameObject("HUD");
            Object.DontDestroyOnLoad(root);
            root.SetActive(false);
            var hud = root.AddComponent<HUDController>();
            var evGo = Child(root, "Events");
            evGo.AddComponent<AudioSource>();
            var ev = evGo.AddComponent<EventNotification>();
            Toasts(ev);
            Set(hud, "_eventNotification", ev);
            Set(hud, "_enemyHealth", Child(root, "EnemyHealth").AddComponent<EnemyHealth>());
            var players = Child(root, "Players");
            players.AddComponent<AudioSource>();
            Set(hud, "_playerHUD", players.AddComponent<PlayersHUD>());
            root.SetActive(true);
            return hud;
        }

        /// <summary>
        /// A game in play in scene "Street" (chapter 1): the managers, the party at `at`, the GUI and HUD, a loaded
        /// dialogue database "Chapter1" (a variable, a quest, a conversation), and the game's Lua functions registered
        /// as ConfigureGame does.
        /// </summary>
        public static PlayerManager Game(Vector2 at)
        {
            Managers();
            var hero = Hero(at);
            Gui();
            Hud();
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

        /// <summary>The event toasts' panel and toast prefab (Panel/Image, Panel/Text) and the save icon.</summary>
        public static void Toasts(EventNotification ev)
        {
            ev.panel = Child(ev.gameObject, "Panel").transform;
            var toast = Engine.Prefab("Notification");
            toast.AddComponent<RectTransform>();
            var panel = Child(toast, "Panel");
            Child(panel, "Image").AddComponent<Image>();
            Child(panel, "Text").AddComponent<Text>();
            ev.notificationPrefab = toast.GetComponent<RectTransform>();
            ev.saveIcon = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.one * 0.5f);
        }

        // ------------------------------------------------------------ the booted game (the host's start)

        /// <summary>
        /// The host's boot, its assets completed where the save reaches them (the level's SceneInfo, the heroes' three
        /// hearts and their tagged interactive area, the dialogue database as a Resources asset), to the main menu.
        /// </summary>
        public static void Boot(Action inLevel = null, Action prefabs = null)
        {
            Start.StartTests.BootToMainMenu(() =>
            {
                var level = Engine.SceneBuilders[global::Boot.FirstLevel];
                Engine.SceneBuilders[global::Boot.FirstLevel] = () =>
                {
                    level();
                    new GameObject("SceneInfo").AddComponent<SceneInfo>().chapterNum = 1;
                    if (inLevel != null) inLevel();
                };
                if (prefabs != null) prefabs();
                var characters = (GameObject)Engine.Assets["Characters/Player/Characters"];
                foreach (var hp in characters.GetComponentsInChildren<CharacterHealth>(true))
                    Set(hp, "_totalHealth", 3f);
                LayerMask.SetLayerName(9, "InteractiveArea");
                var area = characters.transform.Find("InteractiveArea").gameObject;
                area.tag = "Player";
                area.layer = 9;
                area.GetComponent<CircleCollider2D>().isTrigger = true;
            });
            Engine.Assets["DialogueDatabases/Crossing Souls"] = DialogueManager.Instance.initialDatabase;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
