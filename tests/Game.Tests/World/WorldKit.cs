using System;
using System.Collections.Generic;
using System.Reflection;
using CrossingSouls;
using CrossingSouls.HazardsV2;
using CrossingSouls.Player;
using MonsterLove.StateMachine;
using UnityEngine;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;
using Activator = CrossingSouls.HazardsV2.Activator;

namespace Tests.World
{
    /// <summary>
    /// Small builders for the world's tests: the game state, a minimal hero (only what the world's code looks up),
    /// and objects as a scene would hold them.
    /// </summary>
    static class WorldKit
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Sets a field or auto-property (any access level) the way the inspector or a prefab would.</summary>
        public static void Set(object target, string name, object value) { Inspector.Set(target, name, value); }

        public static object Get(object target, string name) { return Inspector.Get(target, name); }

        /// <summary>The host's managers, the GameManager in the given state, as the boot leaves it (state entered earlier).</summary>
        public static void GameState(GameManager.States state)
        {
            GameManager gm = UnityEngine.Object.FindObjectOfType<GameManager>() ?? Tests.Save.SaveKit.Managers();
            Set((StateEngine)Get(gm, "_stateEngine"), "_current", state);
        }

        /// <summary>
        /// A minimal hero: PlayerManager → RealmPlayer (realm, world position with "Shadow", child "InteractiveArea"
        /// tagged Player on layer InteractiveArea) → active CharacterManager.
        /// </summary>
        public static RealmPlayer MakeHero(Vector2 at, Realms realm = Realms.Living, int level = 0)
        {
            var pmGo = new GameObject("PlayerManager");
            var pm = pmGo.AddComponent<PlayerManager>();
            pm.enabled = false;

            var rpGo = new GameObject("Living");
            rpGo.transform.SetParent(pmGo.transform);
            rpGo.transform.position = at;
            new GameObject("Shadow").transform.SetParent(rpGo.transform, false);
            var area = new GameObject("InteractiveArea");
            area.tag = "Player";
            area.layer = LayerMask.NameToLayer("InteractiveArea");
            area.transform.SetParent(rpGo.transform, false);
            var box = area.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.5f, 0.5f);
            var pwp = rpGo.AddComponent<PlayerWorldPosition>();
            Set(pwp, "_currentLevel", level);
            Set(pwp, "_shadowLevel", level);
            var rp = rpGo.AddComponent<RealmPlayer>();
            rp.enabled = false;
            rp.Realm = realm;
            Set(rp, "PlayerWorldPosition", pwp);
            Set(rp, "InteractiveArea", box);

            var chGo = new GameObject("Character");
            chGo.transform.SetParent(rpGo.transform, false);
            new GameObject("Sprite").AddComponent<SpriteRenderer>().transform.SetParent(chGo.transform, false);
            var ch = chGo.AddComponent<CharacterManager>();
            Set(ch, "Parent", rp);
            var ctrlGo = new GameObject("Controller");
            ctrlGo.SetActive(false);
            ctrlGo.transform.SetParent(chGo.transform, false);
            var ctrl = ctrlGo.AddComponent<CSCharacterController>();
            InState(ctrl, CSCharacterController.States.Grounded);
            Set(ch, "CharacterController", ctrl);
            Set(pm, "_activeCharacter", ch);
            rp.VisibleCharacter = ch;
            return rp;
        }

        /// <summary>Moves the hero's interactive area so that the engine's trigger messages fire on the next fixed step.</summary>
        public static void MoveHero(RealmPlayer hero, Vector2 to)
        {
            hero.transform.position = to;
        }

        /// <summary>An inactive object with "Shadow" and an ObjectWorldPosition, a trigger box of the given size.</summary>
        public static GameObject Placed(string name, Vector2 at, Vector2 size, int level = 0)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            new GameObject("Shadow").transform.SetParent(go.transform, false);
            var owp = go.AddComponent<ObjectWorldPosition>();
            Set(owp, "_currentLevel", level);
            Set(owp, "_shadowLevel", level);
            var box = go.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = size;
            return go;
        }

        /// <summary>The inspector's view of an activator: no cinematic, its activables, its source activators.</summary>
        public static void Wire(Activator activator, IEnumerable<Activable> activables, params Activator[] sources)
        {
            activator.activators = new List<Activator>(sources);
            activator.cinematicActivable = new CinematicActivable
            {
                activableObjects = new List<ActivabableObject>
                {
                    new ActivabableObject { activables = new List<Activable>(activables), target = new Com.LuisPedroFonseca.ProCamera2D.CinematicTarget() }
                }
            };
        }

        public static Furniture Furniture(string name)
        {
            var go = new GameObject(name);
            return go.AddComponent<Furniture>();
        }
    
        /// <summary>The player's input profile attached, as GameManager's Playing state does (Interact is key E).</summary>
        public static void PlayerInput()
        {
            GameManager.InputDeviceController.AttachPlayerInputProfile();
        }

        /// <summary>Presses Interact for one frame.</summary>
        public static void Interact()
        {
            Engine.SetKey(KeyCode.E, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.E, false);
            Engine.Frame();
        }

        /// <summary>The host's HUD's action prompt (the "UI/HUD" prefab), the scene controller and input images it asks.</summary>
        public static ActionNotification Hud()
        {
            global::Boot.Prepare();
            GameManager gm = GameManager.Instance;
            Set(gm, "_sceneController", new GameObject("SceneController").AddComponent<SceneController>());
            typeof(InputImageController).GetField("_currentInputImageObject", Any).SetValue(null, ScriptableObject.CreateInstance<InputImageObject>());
            return HUDController.ActionNotification;
        }

        /// <summary>Puts a behaviour with states (kept inactive: its messages need the whole character) in a state.</summary>
        public static void InState<T>(StateBehaviour behaviour, T state) where T : struct
        {
            typeof(StateBehaviour).GetMethod("Initialize", Any).MakeGenericMethod(typeof(T)).Invoke(behaviour, null);
            Set((StateEngine)Get(behaviour, "_stateEngine"), "_current", state);
        }

        /// <summary>The hero's health ("Health", "Health/DamageArea") with its healing particles holder.</summary>
        public static CharacterHealth HeroHealth(RealmPlayer hero, float current, float total,
            CharacterHealth.States state = CharacterHealth.States.Alive, CharacterDamage.States damage = CharacterDamage.States.Normal)
        {
            CharacterManager ch = PlayerManager.Instance.ActiveCharacter;
            var healthGo = new GameObject("Health");
            healthGo.SetActive(false);
            healthGo.transform.SetParent(ch.transform, false);
            var health = healthGo.AddComponent<CharacterHealth>();
            Set(health, "_totalHealth", total);
            Set(health, "_currentHealth", current);
            Set(health, "_healingParticles", new GameObject("Healing"));
            InState(health, state);
            var damageGo = new GameObject("DamageArea");
            damageGo.transform.SetParent(healthGo.transform, false);
            var dmg = damageGo.AddComponent<CharacterDamage>();
            InState(dmg, damage);
            Set(ch, "CharacterHealth", health);
            Set(ch, "CharacterDamage", dmg);
            return health;
        }

        /// <summary>A child (inactive when asked) with the given components.</summary>
        public static GameObject Child(GameObject parent, string name, bool active = true, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(active);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>A sprite renderer with the default material, which the game copies for its flashes.</summary>
        public static SpriteRenderer Drawn(GameObject go, Sprite sprite = null)
        {
            var r = go.AddComponent<SpriteRenderer>();
            r.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            r.sprite = sprite;
            return r;
        }

        /// <summary>An animator with one layer of the given states, each playing a clip of the given length.</summary>
        public static Animator Animated(GameObject go, float clip, params string[] states)
        {
            var controller = new RuntimeAnimatorController();
            foreach (string s in states) controller.AddState(s, new AnimationClip { length = clip });
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        /// <summary>
        /// A controller: the idle state, and the state that a bool or trigger of its name plays, whose clip of the given
        /// length sends the event at its last frame.
        /// </summary>
        public static RuntimeAnimatorController EndsWithEvent(string idle, string state, float length, string function)
        {
            var clip = new AnimationClip { length = length };
            clip.AddEvent(new AnimationEvent { functionName = function, time = length });
            var controller = new RuntimeAnimatorController();
            controller.AddState(idle);
            controller.AddState(state, clip);
            controller.AddTransition(idle, state, state, true);
            return controller;
        }

        public static Sprite Picture(int px = 2) { return Sprite.Create(new Texture2D(px, px), new Rect(0, 0, px, px), Vector2.zero); }

        public static AudioClip Clip(float seconds = 1f) { return AudioClip.Create("Clip", (int)(44100 * seconds), 1, 44100, false); }

        /// <summary>A kinematic body: the trigger messages of the object's children reach it, as a prefab's rigidbody does.</summary>
        public static GameObject Body(GameObject go)
        {
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            return go;
        }

        /// <summary>A w x h map (0.64 tiles) whose layer l holds fill(l) everywhere, and its TileManager. Ids: 2 water, 51 wall, others floor.</summary>
        public static CrossingSouls.TileDev.TileManager Tiles(int w, int h, int layers, Func<int, int> fill)
        {
            GameObject go = Child(null, "TileMap", false);
            var map = go.AddComponent<tk2dTileMap>();
            map.data.tileInfo = new tk2dRuntime.TileMap.TileInfo[60];
            for (int i = 0; i < 60; i++)
                map.data.tileInfo[i] = new tk2dRuntime.TileMap.TileInfo { stringVal = i == 2 ? "Harmful" : i == 51 ? "Wall" : "Floor", intVal = i == 2 ? 20 : 10 };
            map.Create(w, h, layers);
            for (int l = 0; l < layers; l++)
                for (int x = 0; x < w; x++)
                    for (int y = 0; y < h; y++)
                        map.SetTile(x, y, l, fill(l));
            var tm = go.AddComponent<CrossingSouls.TileDev.TileManager>();
            tm.Map = map;
            go.SetActive(true);
            return tm;
        }
    }
}
