/*
 * Covers level changes in the booted game: the realm toggle with its camera animation, a door and
 * quest triggers that load a second level and place the hero at its exit point, the scene
 * controller's fades and direct loads, and the prefab pool across a load. AddSecondLevel registers
 * the second level with the engine's scene builders and gives it an audio entry. Trigger builds an
 * inactive box trigger that fires on trigger enter. Each trigger test activates its trigger three
 * units from the hero and then moves it onto the hero's interactive area, so the entry happens on
 * a known frame.
 */
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.Audio;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Levels
{
    /// <summary>Realm switching, level loads by door or quest, on the booted game.</summary>
    public class LevelTests : EngineTest
    {
        /// <summary>
        /// Scene name of the second level; the scene paths given to the door and quest triggers end
        /// in it.
        /// </summary>
        internal const string Second = "lv02";

        // The second level: a door (TeleportObject) whose origin is "fromFirst", with its exit point.
        internal static void AddSecondLevel()
        {
            // The scene's entry in the audio data asset (music, ambience, snapshots).
            var data = Save.SaveKit.Get(AudioManager.Instance, "sceneAudiosData");
            // The audio entry list is a private field, reached through the save kit's helpers; the
            // new entry gets a music clip and an ambience clip named after the level.
            var list = (List<SceneAudioInfo>)Save.SaveKit.Get(data, "_audioInfos");
            var info = new SceneAudioInfo(Second);
            Save.SaveKit.Set(info, "_music", new AudioClip { name = Second + " music" });
            Save.SaveKit.Set(info, "_ambience", new AudioClip { name = Second + " ambience" });
            list.Add(info);
            // The builder runs when the level loads. It lays out a tagged main camera and a door
            // whose origin name matches the teleport destination the tests use.
            Engine.SceneBuilders[Second] = () =>
            {
                var cam = new GameObject("Main Camera", typeof(Camera), typeof(Com.LuisPedroFonseca.ProCamera2D.ProCamera2D));
                cam.tag = "MainCamera";
                var door = new GameObject("Door");
                door.AddComponent<BoxCollider2D>().isTrigger = true;
                var t = door.AddComponent<TeleportObject>();
                t.originName = "fromFirst";
                t.level = 1;
                t.exitViewDirection = ViewingDirections.Down;
                var exit = new GameObject("ExitPoint").transform;
                exit.SetParent(door.transform, false);
                // Door at (3, 9) with its exit one unit below it, at (3, 8), where the hero should
                // arrive facing down.
                door.transform.position = new Vector3(3f, 9f, 0f);
                exit.localPosition = new Vector3(0f, -1f, 0f);
            };
        }

        // Where the hero's interactive area is.
        internal static Vector3 HeroAt() { return PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea.transform.position; }

        /// <summary>
        /// Builds an inactive 2 by 2 trigger holding a T set to fire on trigger enter; callers fill
        /// its fields and then activate it.
        /// </summary>
        internal static T Trigger<T>(Vector3 at) where T : BaseOnState
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = at;
            var box = go.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(2f, 2f);
            var t = go.AddComponent<T>();
            t.onState = BaseOnState.States.OnTriggerEnter2D;
            return t;
        }

        [Fact]
        public void ToggleDuatSwitchesRealmAndWaitsForTheCameraClip()
        {
            NewGame();
            var cam = GameManager.RealmManager.DuatCamera; // the level's main camera holds it
            PlayerManager.Instance.HasDuatStone = true;

            // Tab toggles into the Duat and puts the camera's animator into its Duat ON state.
            Press(KeyCode.Tab);
            Assert.Equal(Realms.Duat, GameManager.RealmManager.ActiveRealm);
            Assert.True(cam.Animator.GetCurrentAnimatorStateInfo(0).IsName("Duat ON"));
            Press(KeyCode.Tab); // the camera's clip still runs: no switch
            Assert.Equal(Realms.Duat, GameManager.RealmManager.ActiveRealm);
            // Sixty frames let the clip end, so the next Tab is taken.
            Engine.Frames(60);
            Press(KeyCode.Tab);
            Assert.Equal(Realms.Living, GameManager.RealmManager.ActiveRealm);
            Assert.True(cam.Animator.GetCurrentAnimatorStateInfo(0).IsName("Duat OFF"));
        }

        [Fact]
        public void DoorLoadsTheDestinationLevelAndPutsTheHeroAtItsExit()
        {
            NewGame();
            AddSecondLevel();
            // Three units off, the door's 2-unit box stays clear of the hero.
            var door = Trigger<Teleport>(HeroAt() + new Vector3(3f, 0f, 0f));
            door.teleportInfo = new TeleportInfo { sceneName = "Assets/Levels/" + Second, teleportDestination = "fromFirst" };
            door.gameObject.SetActive(true);
            Engine.Frames(2);
            Assert.Equal(Boot.FirstLevel, SceneManager.GetActiveScene().name); // not reached yet

            door.transform.position = HeroAt();
            // The load must start within 2 seconds of the overlap; the wait for play uses
            // RunUntil's default limit.
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Loading, 2f));
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing));
            Assert.Equal(Second, SceneManager.GetActiveScene().name);
            var parent = PlayerManager.Instance.ActiveCharacter.Parent;
            Vector2 exit = GameObject.Find("ExitPoint").transform.position;
            // The hero's shadow ends within a unit of the exit point, facing the door's exit
            // direction.
            Assert.True(Vector2.Distance(exit, parent.PlayerWorldPosition.ShadowTransform.position) < 1f);
            Assert.Equal(ViewingDirections.Down.GetViewingDirectionVector(), parent.LastViewDirection);
        }

        [Fact]
        public void QuestTriggerLoadsTheLevelOfTheQuestsStateAtItsDoor()
        {
            NewGame();
            AddSecondLevel();
            // The quest is made Active, the state that the trigger below maps to the second level.
            QuestLog.SetQuestState("Door quest", QuestState.Active);
            var t = Trigger<LoadSceneByQuestOnState>(HeroAt() + new Vector3(3f, 0f, 0f));
            t.quest = "Door quest";
            t.statesToLevel = new List<QuestStateToLevel>
            {
                new QuestStateToLevel { state = QuestState.Active, teleportInfo = new TeleportInfo { sceneName = "Levels/" + Second, teleportDestination = "fromFirst" } },
            };
            t.gameObject.SetActive(true);
            Engine.Frames(2);
            // Moving the trigger onto the hero fires its trigger enter.
            t.transform.position = HeroAt();
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == Second && GameManager.State == GameManager.States.Playing));
            Vector2 exit = GameObject.Find("ExitPoint").transform.position;
            Assert.True(Vector2.Distance(exit, PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowTransform.position) < 1f);
        }
    

        [Fact]
        public void FadesCoverAndUncoverTheScreenThenRunTheirAction()
        {
            NewGame();
            Engine.Frames(60); // the level's own fade-out ends
            var loader = Save.SaveKit.Get(GameManager.SceneController, "sceneLoader");
            var image = (UnityEngine.UI.Image)Save.SaveKit.Get(loader, "_fadeImage");
            bool covered = false, uncovered = false;

            // A half-second fade to red; its callback runs once the screen is covered.
            GameManager.SceneController.FadeIn(0.5f, Color.red, () => covered = true);
            Assert.True(RunUntil(() => covered, 2f));
            Assert.True(GameManager.SceneController.isFading);
            // Only the red channel is compared, along with full alpha on the fade image.
            Assert.Equal(Color.red.r, image.canvasRenderer.GetColor().r);
            Assert.Equal(1f, image.canvasRenderer.GetAlpha());

            GameManager.SceneController.FadeOut(0.5f, () => uncovered = true);
            Assert.True(RunUntil(() => uncovered, 2f));
            Assert.False(GameManager.SceneController.isFading);
            // After the fade out the image is fully transparent and the controller is no longer
            // fading.
            Assert.Equal(0f, image.canvasRenderer.GetAlpha());
        }

        [Fact]
        public void PooledPrefabsAreReusedAndALevelLoadDropsTheScenePools()
        {
            NewGame();
            Engine.Frames(60); // the level's own load ends
            AddSecondLevel();
            var prefab = new GameObject("Spark");
            var first = PrefabPoolingManager.Instance.GetPooledPrefab(prefab, new Vector2(2f, 3f), 1);
            Assert.True(first.activeInHierarchy);
            // The pooled object appears at the requested position, with z 0.
            Assert.Equal(new Vector3(2f, 3f, 0f), first.transform.position);
            Assert.Equal(3, first.transform.parent.childCount);
            var second = PrefabPoolingManager.Instance.GetPooledPrefab(prefab, Vector2.zero, 1);
            // A second request while the first object is still active hands out another object.
            Assert.NotSame(first, second);
            first.SetActive(false);
            // Once deactivated, the first object is handed out again.
            Assert.Same(first, PrefabPoolingManager.Instance.GetPooledPrefab(prefab, Vector2.zero, 1));
            var other = new GameObject("Spark", typeof(BoxCollider2D)); // another prefab of the same name gets its own pool
            // Pools are told apart by more than the name, since the second prefab's collider is on
            // the object it gets.
            Assert.NotNull(PrefabPoolingManager.Instance.GetPooledPrefab(other, Vector2.zero, 1).GetComponent<BoxCollider2D>());

            // A load by destination id drops the scene pools; the first pooled object is then
            // destroyed, which Unity's == null sees.
            GameManager.SceneController.LoadLevelByID("fromFirst", Second, false, 0.25f, 0.25f);
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == Second && GameManager.State == GameManager.States.Playing));
            Assert.True(first == null);

            Engine.SceneBuilders["lv03"] = Engine.SceneBuilders[Second];      // the same level, with no audio entry
            // A level with no audio entry still loads through to play.
            GameManager.SceneController.LoadLevel("lv03", false, GameManager.States.Playing, 0.25f, 0.25f);
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "lv03" && GameManager.State == GameManager.States.Playing));
        }
    

        [Fact]
        public void QuestTeleportLoadsOnlyWhenTheQuestsStateHasALevel()
        {
            NewGame();
            AddSecondLevel();
            // The quest is Active, but the trigger maps only Success to a level, so entering it
            // first loads nothing.
            QuestLog.SetQuestState("Door quest", QuestState.Active);
            var t = Trigger<TeleportByQuest>(HeroAt() + new Vector3(3f, 0f, 0f));
            t.quest = "Door quest";
            t.statesToLevel = new List<QuestStateToLevel>
            {
                new QuestStateToLevel { state = QuestState.Success, teleportInfo = new TeleportInfo { sceneName = "Levels/" + Second, teleportDestination = "fromFirst" } },
            };
            t.gameObject.SetActive(true);
            Engine.Frames(2);
            t.transform.position = HeroAt();
            Engine.Frames(30); // no entry for Active: nothing loads
            Assert.Equal(GameManager.States.Playing, GameManager.State);

            QuestLog.SetQuestState("Door quest", QuestState.Success);
            // The trigger is moved away and back, so the hero enters it again after the quest
            // state changes.
            t.transform.position = HeroAt() + new Vector3(3f, 0f, 0f);
            Engine.Frames(2);
            t.transform.position = HeroAt();
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == Second && GameManager.State == GameManager.States.Playing));
        }
    }
}
