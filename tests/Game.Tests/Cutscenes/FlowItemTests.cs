/*
 * Runs cutscenes whose single events reach outside the timeline: a quest state in the quest log, a
 * Steam achievement, a movie and a level load. Each test builds the cutscene, plays it, steps a
 * fixed number of frames and reads the result from the global service the event touched. The video
 * and level events are also checked to keep the cutscene paused while they run.
 */
using CinemaDirector;
using CrossingSouls.Core;
using PixelCrushers.DialogueSystem;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class FlowItemTests : EngineTest
    {
        [Fact]
        public void QuestAndAchievementItemsSetTheQuestStateAndUnlockTheAchievement()
        {
            Save.SaveKit.Managers();
            var cutscene = NewCutscene("Cutscene", 0.5f);
            var quest = Global<SetQuestState>(cutscene, 0.1f);
            quest.questName = "Find the Duat stone";
            quest.questState = QuestState.Active;
            Global<CTSUnlockAchivement>(cutscene, 0.1f).achivement = AchivementEnum.ACHI_EXPL_5;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();
            Engine.Frames(10);

            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("Find the Duat stone"));
            // The achievement is read back from Steam by the id string that matches the enum
            // member's name.
            Assert.True(SteamUserStats.GetAchievement("ACHI_EXPL_5", out bool achieved) && achieved);
        }

        [Fact]
        public void PlayVideoPausesTheCutsceneWhileTheMoviesPlay()
        {
            Save.SaveKit.Managers();
            var cutscene = NewCutscene("Cutscene", 1f);
            // The movie lasts one second. Starting at 0.1 s, it still holds the cutscene paused at
            // frame 30 and has released it before frame 120.
            Global<PlayVideo>(cutscene, 0.1f).videoName = new[] { new CrossPlatformMovie { movieTexture = new MovieTexture("Flashback", 1f) } };
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(30);
            Assert.Equal(Cutscene.CutsceneState.Paused, cutscene.State);
            Engine.Frames(90); // the movie ran its second: the cutscene goes on
            Assert.NotEqual(Cutscene.CutsceneState.Paused, cutscene.State);
            Engine.Frames(60);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
        }

        [Fact]
        public void LoadLevelPausesTheCutsceneAndLoadsTheSceneIntoTheNextState()
        {
            PlayingGame();
            var cutscene = NewCutscene("Cutscene", 1f);
            var load = Global<LoadLevel>(cutscene, 0.1f);
            load.sceneName = Boot.FirstLevel;
            load.nextState = GameManager.States.Playing;
            load.unityEvent = new UnityEngine.Events.UnityEvent();
            int after = 0;
            load.unityEvent.AddListener(() => after++);
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(10);
            Assert.Equal(Cutscene.CutsceneState.Paused, cutscene.State);
            // 300 frames leave room for the scene load. After it, the event's nextState must be
            // the game state and its UnityEvent must have fired exactly once.
            Engine.Frames(300);
            Assert.Equal(Boot.FirstLevel, SceneManager.GetActiveScene().name);
            Assert.Equal(GameManager.States.Playing, GameManager.State);
            Assert.Equal(1, after);
            // Unity's overloaded == reports a destroyed object as null, which is why this compares
            // with == instead of using Assert.Null.
            Assert.True(cutscene == null); // the old scene's cutscene went with it
        }
    }
}
