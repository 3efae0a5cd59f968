/*
 * Plays short cutscenes built in code, each with one dialogue event, and checks how the cutscene
 * and the Dialogue System's active conversation affect each other. A StartConversation event must
 * keep the cutscene paused until its conversation closes and then let it finish. A
 * StopConversation event must end a conversation that was already running.
 */
using CinemaDirector;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.CinemaDirector;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class DialogueItemTests : EngineTest
    {
        [Fact]
        public void StartConversationPausesTheCutsceneUntilCharliesLineIsClosed()
        {
            Save.SaveKit.Managers();
            GameManager.ChangeState(GameManager.States.InGameCutscene);
            var cutscene = NewCutscene("Cutscene", 1f);
            var talk = Global<StartConversationEvent>(cutscene, 0.1f);
            talk.conversation = "LoadingScreen/01";
            talk.dialogueType = DialogueSelector.DialogueUIType.Charlie;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            // The event fires at 0.1 s, so by frame 30 the cutscene has stopped its clock there;
            // RunningTime may overshoot by a frame or so, hence the 0.15 upper bound.
            Engine.Frames(30);
            Assert.Equal(Cutscene.CutsceneState.Paused, cutscene.State);
            Assert.True(DialogueManager.IsConversationActive);
            float pausedAt = cutscene.RunningTime;
            Assert.InRange(pausedAt, 0.1f, 0.15f);

            // Continue is pressed at most five times, so a conversation that never closes fails
            // the asserts below instead of looping forever.
            for (int i = 0; i < 5 && DialogueManager.IsConversationActive; i++) Dialogue.DialogueKit.PressContinue();
            Assert.False(DialogueManager.IsConversationActive);
            Assert.Equal(Cutscene.CutsceneState.Playing, cutscene.State);
            Engine.Frames(60);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
        }

        [Fact]
        public void StopConversationStopsTheRunningConversation()
        {
            Save.SaveKit.Managers();
            GameManager.ChangeState(GameManager.States.InGameCutscene);
            Engine.Frames(2);
            DialogueManager.Instance.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Charlie);
            DialogueManager.StartConversation("LoadingScreen/01");
            Assert.True(DialogueManager.IsConversationActive);
            var cutscene = NewCutscene("Cutscene", 1f);
            // The stop event is bound to a bare GameObject named Charlie with no components, and
            // the test only checks that the running conversation ends.
            ForActor<StopConversationEvent>(cutscene, new GameObject("Charlie").transform, 0.1f);
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(10);
            Assert.False(DialogueManager.IsConversationActive);
        }
    }
}
