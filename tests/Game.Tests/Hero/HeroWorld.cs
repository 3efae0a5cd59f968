using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using InControl;
using MonsterLove.StateMachine;
using tk2dRuntime.TileMap;
using UnityEngine;
using static Parts;

namespace Tests.Hero
{
    /// <summary>
    /// What a game scene holds for the hero: the game manager in a state with the player's input profile, a tk2d tile
    /// map with a TileManager, and the hero's prefab hierarchy (survey 03, "Hierarchy to fabricate").
    /// </summary>
    public static class HeroWorld
    {
        // Tile ids of the map's tile info.
        public const int Floor = 0, Wall = 1, Water = 2, Void = 3, ClimbStart = 4, Climb = 5;
        public const float T = 0.64f;

        public static void Set(object target, string name, object value) { Inspector.Set(target, name, value); }

        public static T Get<T>(object target, string name) { return (T)Inspector.Get(target, name); }

        /// <summary>The game manager in a state (as its state machine would hold it) with the player's controls attached.</summary>
        public static GameManager Game(GameManager.States state = GameManager.States.Playing)
        {
            var go = new GameObject("GameManager");
            var gm = go.AddComponent<GameManager>();
            var module = new GameObject("InControl").AddComponent<InControlInputModule>();
            var input = (InputProfileController)RuntimeHelpers.GetUninitializedObject(typeof(InputProfileController));
            input.PlayerInputProfile = new PlayerInputProfile(module, "QWERTY");
            Set(gm, "_inputDeviceController", input);
            var settings = (SettingsController)RuntimeHelpers.GetUninitializedObject(typeof(SettingsController));
            Set(settings, "_currentSetting", new Settings());
            Set(gm, "_settingsController", settings);
            // The HUD prefab's damage flash.
            var hud = new GameObject("HUD").AddComponent<CrossingSouls.HUD.HUDController>();
            var effectGo = Child(hud.gameObject, "DamageEffect");
            effectGo.SetActive(false);
            var effect = effectGo.AddComponent<DamageEffect>();
            Set(effect, "damageImage", Child(effectGo, "Image").AddComponent<UnityEngine.UI.Image>());
            Set(effect, "blinkIntensity", AnimationCurve.Linear(0, 0.1f, 1, 0.1f));
            Set(effect, "keepIntensity", AnimationCurve.Linear(0, 0.1f, 1, 0.1f));
            effectGo.SetActive(true);
            Set(hud, "_damageEffect", effect);
            Set(input, "_incontrolInputModule", module);
            Set(gm, "_realmManager", Child(go, "RealmManager").AddComponent<RealmManager>());
            Set(hud, "_enemyHealth", Child(hud.gameObject, "EnemyHealth").AddComponent<global::EnemyHealth>());
            Set(hud, "_playerHUD", Child(hud.gameObject, "PlayersHUD").AddComponent<CrossingSouls.HUD.PlayersHUD>());
            var gui = new GameObject("GUI");
            gui.SetActive(false);
            var dpadGo = Child(gui, "Dpad");
            Child(dpadGo, "Panel");
            var dpad = dpadGo.AddComponent<CrossingSouls.GUI.DpadManager>();
            Set(gui.AddComponent<CrossingSouls.GUI.GUIController>(), "_dpad", dpad);
            gui.SetActive(true);
            dpadGo.SetActive(false);                                  // shown only with the gameplay HUD
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>().orthographic = true;
            SetState(gm, state);
            return gm;
        }

        public static void SetState(StateBehaviour sb, Enum state)
        {
            var engine = sb.GetComponent<StateEngine>();
            typeof(StateBehaviour).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(state.GetType()).Invoke(sb, null);
            Set(engine, "_current", state);
        }

        /// <summary>A w x h map, 3 layers (the last is the climbing layer), floor on layer 0 everywhere.</summary>
        public static TileManager Map(int w = 12, int h = 12)
        {
            var go = new GameObject("TileMap");
            go.SetActive(false);
            var map = go.AddComponent<tk2dTileMap>();
            map.data.tileInfo = new[]
            {
                new TileInfo { stringVal = "Floor", intVal = 10 },
                new TileInfo { stringVal = "Wall", intVal = 0 },
                new TileInfo { stringVal = "Harmful", intVal = 20 },
                new TileInfo { stringVal = "Harmful", intVal = 10 },
                new TileInfo { stringVal = "Floor", intVal = 70 },
                new TileInfo { stringVal = "Climb", intVal = 0 },
            };
            map.Create(w, h, 3);
            for (int x = 0; x < w; x++)
                for (int y = 0; y < h; y++)
                    map.SetTile(x, y, 0, Floor);
            var tm = go.AddComponent<TileManager>();
            tm.Map = map;
            go.SetActive(true);
            return tm;
        }

        public static Vector2 Cell(int x, int y) { return new Vector2((x + 0.5f) * T, (y + 0.5f) * T); }

        /// <summary>
        /// A RealmPlayer with one hero, as the Characters prefab holds them, initialised by RealmPlayer.Init and made the
        /// active character; the hero stands with its shadow at <paramref name="at"/>.
        /// </summary>
        public static CharacterManager Hero<TController, TCombat>(Vector2 at, CharacterNames name = CharacterNames.Chris,
            Action<GameObject> weapon = null, float health = 3f, Type animation = null)
            where TController : CSCharacterController where TCombat : CharacterCombat
        {
            var root = new GameObject("Living");
            root.SetActive(false);
            root.AddComponent<RealmPlayer>();
            var pwp = root.AddComponent<PlayerWorldPosition>();
            var shadow = Child(root, "Shadow");
            shadow.AddComponent<SpriteRenderer>().sprite =
                Sprite.Create(new Texture2D(12, 6), new Rect(0, 0, 12, 6), new Vector2(0.5f, 0.5f), 25f); // 0.48 x 0.24
            shadow.transform.localPosition = new Vector3(0, -0.2f, 0);
            var col = Child(shadow, "Collider").AddComponent<CircleCollider2D>();
            col.radius = 0.15f;
            var area = Child(root, "InteractiveArea");
            area.AddComponent<CircleCollider2D>().isTrigger = true;
            Child(area, "Notification");
            var spot = Child(root, "Spotlight");
            spot.AddComponent<SpriteRenderer>();
            spot.AddComponent<SpotlightMovement>();
            var rb = root.AddComponent<CSRigidbody>();
            Set(rb, "collisionTiles", TileType.Wall);
            root.GetComponent<Rigidbody2D>().gravityScale = 0f;   // the pseudo-3D height is CSRigidbody's own

            var hero = Child(root, name.ToString());
            hero.SetActive(false);
            var cm = hero.AddComponent<CharacterManager>();
            Set(cm, "name", name);
            var animator = hero.AddComponent<Animator>();
            var controller = new RuntimeAnimatorController();
            foreach (var s in new[] { "Idle", "Evade", "Damaged", "Drown", "FallToVoid", "Death", "Die", "Aim", "Shoot",
                "Attack.FirstAttack", "Attack.SecondAttack", "Attack.ThirdAttack", "Attack.ProjectileAttack",
                "Block.Idle", "Block.Walking", "Dash", "Climbing", "ClimbingFinish" })
                controller.AddState(s, new AnimationClip { name = s, length = 0.5f });
            controller.AddState("Rest", new AnimationClip { name = "Rest", length = 1f }, "Rest");
            animator.runtimeAnimatorController = controller;
            hero.AddComponent(animation ?? typeof(CharacterAnimation));
            var audio = hero.AddComponent<CharacterAudio>();
            foreach (var source in new[] { "footAudioSource", "healthAudioSource", "combatAudioSource", "yieldAudioSource" })
                Set(audio, source, Child(hero, source).AddComponent<AudioSource>());
            var clips = ScriptableObject.CreateInstance<CrossingSouls.Entity.Core.ChrisAudioContainer>();
            foreach (var f in clips.GetType().GetFields())
                if (f.FieldType == typeof(AudioClip[]))
                    f.SetValue(clips, new[] { AudioClip.Create(f.Name, 4410, 1, 44100, false) });
            Set(audio, "characterAudioContainer", clips);
            hero.AddComponent<CharacterFXs>();
            var sprite = Child(hero, "Sprite");
            sprite.AddComponent<SpriteRenderer>();
            Child(sprite, "Sweat").AddComponent<ParticleSystem>();
            if (name == CharacterNames.Charlie)
            {
                Child(sprite, "DashTrail").AddComponent<DashTrail>();
                var hook = Child(sprite, "Slingshot Canvas").AddComponent<CharlieHook>();
                foreach (var part in new[] { "panel", "slider", "pointer" })
                    Set(hook, part, Child(hook.gameObject, part).AddComponent<RectTransform>());
            }
            var healing = Child(sprite, "Healing");
            var hp = Child(healing, "Particles");
            hp.AddComponent<ParticleSystem>();
            hp.AddComponent<AudioSource>();
            var healthGo = Child(hero, "Health");
            var ch = healthGo.AddComponent<CharacterHealth>();
            Set(ch, "_totalHealth", health);
            Set(ch, "_energyRecoverRate", 10f);
            var dmg = Child(healthGo, "DamageArea");
            dmg.AddComponent<CircleCollider2D>().isTrigger = true;
            dmg.AddComponent<CharacterDamage>();
            var ctrl = Child(hero, "Controller").AddComponent<TController>();
            Set(ctrl, "movementSpeed", 2f);
            Set(ctrl, "inAirSpeed", 1f);
            Set(ctrl, "jumpForce", 4f);
            Set(ctrl, "jumpEnergyCost", 10f);
            Set(ctrl, "evadeEnergyCost", 20f);
            Set(ctrl, "evadeFirstDistance", 0.3f); Set(ctrl, "evadeFirstTime", 0.1f);
            Set(ctrl, "evadeSecondDistance", 0.2f); Set(ctrl, "evadeSecondTime", 0.1f);
            Set(ctrl, "evadeThirdDistance", 0.1f); Set(ctrl, "evadeThirdTime", 0.1f);
            var combat = Child(hero, "Combat");
            combat.AddComponent<TCombat>();
            var w = Child(combat, "Weapon");
            if (weapon != null) weapon(w);

            root.transform.position = new Vector3(at.x, at.y + 0.2f, 0);
            var rp = root.GetComponent<RealmPlayer>();
            rp.Realm = Realms.Living;
            root.SetActive(true);
            rp.Init(new List<CharacterConfig> { new CharacterConfig(name, true, true, true) });
            rp.VisibleCharacter = cm;
            Set(PlayerManager.Instance, "_activeCharacter", cm);
            pwp.UpdateSpriteTransform(sprite.transform);
            hero.SetActive(true);
            return cm;
        }

        public static CharacterManager Hero(Vector2 at) { return Hero<CSCharacterController, CharacterCombat>(at); }

        /// <summary>An enemy ("Shadow", "Sprite", tagged Enemy) at a place: the attacker that an attack on the hero names.</summary>
        public static ObjectWorldPosition Enemy(Vector2 at)
        {
            var go = new GameObject("Enemy");
            go.SetActive(false);
            go.tag = "Enemy";
            Child(go, "Shadow").AddComponent<SpriteRenderer>();
            Child(go, "Sprite").AddComponent<SpriteRenderer>();
            var owp = go.AddComponent<ObjectWorldPosition>();
            go.transform.position = at;
            go.SetActive(true);
            return owp;
        }
    }
}
