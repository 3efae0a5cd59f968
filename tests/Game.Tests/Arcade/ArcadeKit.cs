using System;
using System.Collections.Generic;
using System.Reflection;
using CrossingSouls.Arcade;
using CrossingSouls.Audio;
using CrossingSouls.Quest;
using InControl;
using MonsterLove.StateMachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using static Parts;

namespace Tests.Arcade
{
    /// <summary>
    /// What the arcade scenes and the managers' prefab would hold, built in code, and the player's input.
    /// </summary>
    static class ArcadeKit
    {
        // An inspector value (serialized field, any access level, declared on the type or a base).
        public static void Set(object target, string name, object value) { Inspector.Set(target, name, value); }

        public static T Get<T>(object target, string name) { return (T)Inspector.Get(target, name); }

        /// <summary>
        /// The host's managers' prefab, booted, then the GameManager in state Arcade with the arcade input profile
        /// attached, as a retry reload leaves it; and the countdown texts of the Menu table.
        /// </summary>
        public static GameManager Managers(bool arcade = true)
        {
            GameManager gm = Save.SaveKit.Managers();

            // The arcade state as the reload into the minigame leaves it: arcade input attached; or the game in play.
            var engine = Get<StateEngine>(gm, "_stateEngine");
            Set(engine, "_current", arcade ? GameManager.States.Arcade : GameManager.States.Playing);
            if (arcade)
                GameManager.InputDeviceController.AttachArcadeInputProfile();
            else
                GameManager.InputDeviceController.AttachPlayerInputProfile();

            Texts();
            return gm;
        }

        public static readonly Dictionary<string, string> Words = new Dictionary<string, string>
        {
            { "_Ready", "Ready?" }, { "_Steady", "Steady..." }, { "_Run", "Run!" }, { "_Fly", "Fly!" },
            { "_Drive", "Drive!" }, { "_Fight", "Fight!" }, { "_WellDone", "Well done!" },
        };

        static void Texts()
        {
            var table = ScriptableObject.CreateInstance<LocalizedTextTable>();
            table.languages.Add("en");
            foreach (var w in Words)
                table.fields.Add(new LocalizedTextTable.LocalizedTextField { name = w.Key, values = new List<string> { w.Value } });
            Engine.Assets["Localization/Menu"] = table;
        }

        /// <summary>The arcade HUD the scene holds: tutorial panel, countdown and game-over texts, set on the manager.</summary>
        public static void Hud(ArcadeManager manager)
        {
            var ui = new GameObject("UI");
            var tutorial = Child(ui.transform, "Tutorial").AddComponent<RectTransform>();
            tutorial.gameObject.SetActive(false);
            var countDown = Child(ui.transform, "CountDown").AddComponent<Text>();
            countDown.gameObject.SetActive(false);
            var gameOver = Child(ui.transform, "GameOver").AddComponent<Text>();
            gameOver.gameObject.SetActive(false);
            Set(manager, "tutorial", tutorial);
            Set(manager, "countDown", countDown);
            Set(manager, "gameOver", gameOver);
        }

        public static GameObject Tutorial(ArcadeManager m) { return Get<RectTransform>(m, "tutorial").gameObject; }
        public static Text CountDown(ArcadeManager m) { return Get<Text>(m, "countDown"); }
        public static Text GameOver(ArcadeManager m) { return Get<Text>(m, "gameOver"); }

        public static void Seconds(float seconds)
        {
            Engine.Frames(Mathf.CeilToInt(seconds * 60f) + 1);
        }

        /// <summary>The scene loader's order: the scene name, exit id and state it was asked to load.</summary>
        public static string LoadOrder()
        {
            var loader = Get<SceneLoader>(GameManager.SceneController, "sceneLoader");
            object info = Get<object>(loader, "_sharedInfo");
            var t = info.GetType();
            return t.GetField("SceneName").GetValue(info) + "|" + t.GetField("IdOfNextScene").GetValue(info) + "|" + t.GetField("NextStateAfterLoad").GetValue(info);
        }

        /// <summary>Records every arcade state change until disposed.</summary>
        public sealed class StateLog : IDisposable
        {
            public readonly List<ArcadeManager.States> States = new List<ArcadeManager.States>();
            public StateLog() { ArcadeManager.statedChanged += Add; }
            void Add(ArcadeManager.States s) { States.Add(s); }
            public void Dispose() { ArcadeManager.statedChanged -= Add; }
        }
    }
}
