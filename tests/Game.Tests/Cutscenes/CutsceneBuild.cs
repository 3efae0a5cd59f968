using System;
using System.Reflection;
using CinemaDirector;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls;
using CrossingSouls.Audio;
using CrossingSouls.Entity;
using CrossingSouls.Player;
using UnityEngine;
using UnityEngine.Audio;
using static Parts;

namespace Tests.Cutscenes
{
    /// <summary>
    /// What a scene or a cutscene asset would hold, built in code: the managers' tree, cutscenes
    /// (cutscene, track group, track, item objects) and inspector values.
    /// </summary>
    static class CutsceneBuild
    {
        // An inspector value (serialized field, any access level, declared on the type or a base).
        public static void Set(object target, string name, object value) { Inspector.Set(target, name, value); }

        public static T Get<T>(object target, string name) { return (T)Inspector.Get(target, name); }

        // The audio manager of the host's managers: music and ambience sources and the mixers with their snapshots.
        public static AudioManager Audio()
        {
            Save.SaveKit.Managers();
            Engine.Frames(10); // its start-up mute has run
            return Singleton<AudioManager>.Instance;
        }

        public static AudioClip Clip(string name, float seconds = 10f)
        {
            var clip = AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
            clip.name = name;
            return clip;
        }

        // The scene's main camera with the 2D camera, its shake and pixel-perfect extensions.
        public static ProCamera2D MainCamera()
        {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            go.AddComponent<Camera>().orthographic = true;
            go.transform.position = new Vector3(0f, 0f, -10f);
            go.AddComponent<ProCamera2DShake>();
            go.AddComponent<ProCamera2DPixelPerfect>();
            return go.AddComponent<ProCamera2D>();
        }

        public static Transform Point(string name, float x, float y)
        {
            var t = new GameObject(name).transform;
            t.position = new Vector3(x, y, 0f);
            return t;
        }

        // An NPC as its prefab holds it: controller, world position with "Sprite" and "Shadow" (feet 0.5 below), animation.
        public static NPCController Npc(string name, float x, float y)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            Child(go.transform, "Sprite").AddComponent<SpriteRenderer>();
            var shadow = Child(go.transform, "Shadow");
            shadow.AddComponent<SpriteRenderer>();
            shadow.transform.localPosition = new Vector3(0f, -0.5f, 0f);
            var npc = go.AddComponent<NPCController>();
            go.AddComponent<ObjectWorldPosition>();
            Set(go.AddComponent<NPCAnimation>(), "_uniqueID", name);
            go.transform.position = new Vector3(x, y, 0f);
            go.SetActive(true);
            return npc;
        }

        // A game in state Playing with Chris in the living realm: the host's prefabs (managers, GUI, HUD, party),
        // the boot's start and the player's configuration.
        public static GameManager PlayingGame()
        {
            Boot.Prepare();
            var config = ScriptableObject.CreateInstance<PlayerManagerConfig>();
            config.Add(new CharacterConfig(CharacterNames.Chris, false, true, true), Realms.Living);
            var gm = GameManager.Instance;
            gm.Init(false, GameManager.States.Initializing, config);
            GameManager.ChangeState(GameManager.States.Playing);
            Engine.Frames(2);
            return gm;
        }

        // A cutscene object (inactive until the caller activates it, as its scene would load it).
        public static Cutscene NewCutscene(string name, float duration)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var cutscene = go.AddComponent<Cutscene>();
            cutscene.Duration = duration;
            return cutscene;
        }

        // An item on a global track of the cutscene's director group.
        public static T Global<T>(Cutscene cutscene, float firetime, float duration = 0f) where T : TimelineItem
        {
            var group = cutscene.GetComponentInChildren<DirectorGroup>(true);
            if (group == null) group = Child(cutscene.transform, "Director Group").AddComponent<DirectorGroup>();
            return Item<T, GlobalItemTrack>(group.transform, firetime, duration);
        }

        // An item on an actor track of a new actor group for `actor`.
        public static T ForActor<T>(Cutscene cutscene, Transform actor, float firetime, float duration = 0f) where T : TimelineItem
        {
            var group = Child(cutscene.transform, "Actor Group").AddComponent<ActorTrackGroup>();
            group.Actor = actor;
            return Item<T, ActorItemTrack>(group.transform, firetime, duration);
        }

        static T Item<T, TTrack>(Transform group, float firetime, float duration) where T : TimelineItem where TTrack : TimelineTrack
        {
            var track = group.GetComponentInChildren<TTrack>(true);
            if (track == null) track = Child(group, typeof(TTrack).Name).AddComponent<TTrack>();
            var item = Child(track.transform, typeof(T).Name).AddComponent<T>();
            item.Firetime = firetime;
            var action = item as TimelineAction;
            if (action != null) action.Duration = duration;
            return item;
        }
    }
}
