using System;
using System.Collections.Generic;
using System.Reflection;
using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.TileDev;
using MonsterLove.StateMachine;
using Xunit;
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

        /// <summary>
        /// The host's managers with the game manager in a state (as its state machine would hold it) and the player's
        /// controls attached; the HUD and GUI come from the host's prefabs when the game asks for them.
        /// </summary>
        public static GameManager Game(GameManager.States state = GameManager.States.Playing)
        {
            var gm = Tests.Save.SaveKit.Managers();
            GameManager.InputDeviceController.AttachPlayerInputProfile();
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
        /// The host's party prefab instantiated and initialised with one hero, as PlayerManager does it, the hero made the
        /// active character and standing with its shadow at <paramref name="at"/>; <paramref name="prepare"/> changes
        /// the hero before it first wakes.
        /// </summary>
        public static CharacterManager Hero(Vector2 at, CharacterNames name = CharacterNames.Chris, float health = 3f,
            Action<GameObject> prepare = null)
        {
            global::Boot.Prepare();
            var rp = ((GameObject)UnityEngine.Object.Instantiate(Engine.Assets["Characters/Player/Characters"],
                new Vector3(at.x, at.y + 0.2f, 0), Quaternion.identity)).GetComponent<RealmPlayer>();
            rp.Realm = Realms.Living;
            var cm = rp.transform.Find(name.ToString()).GetComponent<CharacterManager>();
            Set(cm.transform.Find("Health").GetComponent<CharacterHealth>(), "_totalHealth", health);
            if (prepare != null) prepare(cm.gameObject);
            rp.Init(new List<CharacterConfig> { new CharacterConfig(name, true, true, true) });
            rp.VisibleCharacter = cm;
            Set(PlayerManager.Instance, "_activeCharacter", cm);
            rp.PlayerWorldPosition.UpdateSpriteTransform(cm.transform.Find("Sprite"));
            cm.gameObject.SetActive(true);
            return cm;
        }

        /// <summary>
        /// The booted game's first level, played as <paramref name="name"/>: a cutscene's global events add the hero to
        /// the living party, make it the active one and give it attacks, specials and evades with its own controller.
        /// </summary>
        public static CharacterManager PlayAs(CharacterNames name)
        {
            Tests.Start.StartTests.NewGame();
            Transform hero = PlayerManager.Instance.LivingCharacters.transform.Find(name.ToString());
            var cutscene = Tests.Cutscenes.CutsceneBuild.NewCutscene("Party", 0.2f);
            var add = Tests.Cutscenes.CutsceneBuild.Global<CinemaDirector.AddCharacter>(cutscene, 0f);
            add.realm = Realms.Living;
            add.character = name;
            var change = Tests.Cutscenes.CutsceneBuild.Global<CinemaDirector.ChangeCharacter>(cutscene, 0.05f);
            change.realm = Realms.Living;
            change.character = name;
            var skills = Tests.Cutscenes.CutsceneBuild.Global<CinemaDirector.SetCharacterBehaviour>(cutscene, 0.1f);
            skills.realm = Realms.Living;
            skills.characterName = name;
            skills.animator = hero.GetComponent<Animator>().runtimeAnimatorController;
            skills.speed = hero.GetComponentInChildren<CSCharacterController>(true).movementSpeed;
            skills.canAttack = skills.canSpecial = skills.canEvade = true;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();
            Engine.Frames(30);
            Assert.Equal(name, PlayerManager.Instance.ActiveCharacter.CharacterName);
            return PlayerManager.Instance.ActiveCharacter;
        }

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
