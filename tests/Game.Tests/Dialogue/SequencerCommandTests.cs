using CinemaDirector;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static Tests.Dialogue.DialogueKit;

namespace Tests.Dialogue
{
    /// <summary>The game's sequencer commands, each run by the sequencer from a conversation line's sequence.</summary>
    public class SequencerCommandTests : EngineTest
    {
        static Cutscene NewCutscene(string name, float duration)
        {
            var go = new GameObject(name);
            var cutscene = go.AddComponent<Cutscene>();
            cutscene.Duration = duration;
            var group = new GameObject("Kevin Group");
            group.transform.SetParent(go.transform);
            group.AddComponent<ActorTrackGroup>();
            return cutscene;
        }

        [Fact]
        public void Cinema_plays_the_cutscene_with_the_speaker_bound_and_the_line_waits_for_its_end()
        {
            Game(GameManager.States.InGameCutscene);
            var kevin = new GameObject("Kevin");
            var cutscene = NewCutscene("Intro", 1f);
            var ui = Window<CSUIDialogue>("Cutscene UI");
            DialogueManager.UseDialogueUI(ui.gameObject);
            var db = Database("Cinema");
            var c = Conversation(db, 30, "Test/Cinema");
            Entry(c, 1, 2, "", 0).Sequence = "Cinema(Intro, , Kevin, speaker)";
            Entry(c, 2, 2, "After.", 1);
            DialogueManager.AddDatabase(db);

            DialogueManager.StartConversation("Test/Cinema");
            Engine.Frames(30);
            Assert.Equal(Cutscene.CutsceneState.Playing, cutscene.State);
            Assert.Same(kevin.transform, cutscene.GetComponentInChildren<ActorTrackGroup>().Actor);
            Assert.Equal(string.Empty, ui.dialogue.npcSubtitle.line.text);

            Engine.Frames(40);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            Assert.Equal("After.", ui.dialogue.npcSubtitle.line.text);
        }

        [Fact]
        public void CutsceneFastForward_moves_the_cutscene_on_and_plays_it()
        {
            Game(GameManager.States.InGameCutscene);
            var cutscene = NewCutscene("Intro", 10f);
            cutscene.Play();
            Engine.Frames(2);

            Say("CutsceneFastForward(Intro, 6)");
            Engine.Frames(2);
            Assert.Equal(Cutscene.CutsceneState.Playing, cutscene.State);
            Assert.InRange(cutscene.RunningTime, 6f, 6.1f);
        }

        [Fact]
        public void AnimatorPlayW_plays_the_state_and_keeps_only_its_layer_weighted()
        {
            Game(GameManager.States.InGameCutscene);
            var kevin = new GameObject("Kevin");
            var sprite = new GameObject("Sprite");
            sprite.transform.SetParent(kevin.transform);
            var animator = sprite.AddComponent<Animator>();
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            controller.AddState("Talking", layer: 1);
            animator.runtimeAnimatorController = controller;
            animator.SetLayerWeight(0, 1);
            var logs = Logs();

            Say("AnimatorPlayW(Talking, Kevin, 1); AnimatorPlayW(Dancing, Kevin, 1)");
            Engine.Frames(2);
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Talking"));
            Assert.Equal(0f, animator.GetLayerWeight(0));
            Assert.Equal(1f, animator.GetLayerWeight(1));
            Assert.Contains(logs, l => l.StartsWith("Error") && l.Contains("\"Dancing\""));
        }
        [Fact]
        public void MansionTeleportClip_plays_the_elevator_once_through_the_objects_group()
        {
            Game(GameManager.States.InGameCutscene);
            var clip = AudioClip.Create("elevator", 44100, 1, 44100, false);
            Engine.Assets["Sound/(mansion)elevator_mechanism_002_wide_EDIT"] = clip;
            var mixer = new UnityEngine.Audio.AudioMixer("SFX");
            var objects = mixer.AddGroup("Master/Objects");
            Set(CrossingSouls.Audio.AudioManager.Instance, "_sfxMixer", mixer);

            Say("MansionTeleportClip()");
            Engine.Frames(3);
            var played = System.Array.FindAll(Resources.FindObjectsOfTypeAll<AudioSource>(), a => a.clip == clip);
            Assert.Single(played);
            Assert.True(played[0].isPlaying);
            Assert.Same(objects, played[0].outputAudioMixerGroup);
            Engine.Frames(60);
            Assert.True(played[0] == null);                                 // gone once the clip has played
        }
    }
}
