/*
 * Each test builds the scene objects a sequencer command names and runs the command, either
 * through Say or as the Sequence of a conversation entry. It then steps frames and checks the
 * result: cutscene state and running time, animator states and layer weights, a playing audio
 * source, inventory slots and HUD notices, quest state, view directions, or the active scene.
 * Where a command names a missing object or asset, a valid call runs in the same sequence. The
 * captured Logs must show the failure while the valid call still takes effect.
 */
using CinemaDirector;
using CrossingSouls.Entity;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.HUD;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Dialogue.DialogueKit;
using static Parts;

namespace Tests.Dialogue
{
    /// <summary>The game's sequencer commands, each run by the sequencer from a conversation line's sequence.</summary>
    public class SequencerCommandTests : EngineTest
    {
        /// <summary>
        /// Builds a cutscene of the given duration with one child holding an ActorTrackGroup. This
        /// is the group that Cinema binds the named actor to.
        /// </summary>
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
            var ui = Window<CSUICutsceneDialogue>();
            DialogueManager.UseDialogueUI(ui.gameObject);
            var db = Database("Cinema");
            var c = Conversation(db, 30, "Test/Cinema");
            // The line has no text, so its Cinema command is what holds it on screen. Thirty
            // frames in, the 1 s cutscene is playing with Kevin bound and the subtitle is empty;
            // 40 frames later the cutscene has ended and the next line shows.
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
            // The cutscene is already playing before the command. Fast-forwarding to 6 of its 10
            // seconds keeps it playing, and two frames add less than 0.1 s.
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
            // Kevin's animator sits on the child Sprite, so the command has to find it below the
            // named object. The base layer weight is preset to 1, so reading 0 afterwards shows
            // that the command weighted only the Talking layer.
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            controller.AddState("Talking", layer: 1);
            animator.runtimeAnimatorController = controller;
            animator.SetLayerWeight(0, 1);
            var lou = new GameObject("Lou").AddComponent<Animator>();
            var walker = new RuntimeAnimatorController();
            walker.AddState("Idle");
            walker.AddState("Walk");
            lou.runtimeAnimatorController = walker;
            var logs = Logs();

            // Dancing is a state the controller lacks, so an error naming it is logged. Lou's call
            // gives no layer.
            Say("AnimatorPlayW(Talking, Kevin, 1); AnimatorPlayW(Dancing, Kevin, 1); AnimatorPlayW(Walk, Lou)");
            Engine.Frames(2);
            Assert.True(lou.GetCurrentAnimatorStateInfo(0).IsName("Walk")); // no layer given: the base layer
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Talking"));
            Assert.Equal(0f, animator.GetLayerWeight(0));
            Assert.Equal(1f, animator.GetLayerWeight(1));
            Assert.Contains(logs, l => l.StartsWith("Error") && l.Contains("\"Dancing\""));
        }
        [Fact]
        public void MansionTeleportClip_plays_the_elevator_once_through_the_objects_group()
        {
            Game(GameManager.States.InGameCutscene);
            // The clip holds 44100 samples at 44100 Hz, so it lasts one second. It is registered
            // at the asset path the command loads. After 3 frames exactly one source plays it
            // through the SFX mixer's Objects group, and after 60 more frames that source has been
            // destroyed.
            var clip = AudioClip.Create("elevator", 44100, 1, 44100, false);
            Engine.Assets["Sound/(mansion)elevator_mechanism_002_wide_EDIT"] = clip;
            var objects = CrossingSouls.Audio.AudioManager.Instance.SFXMixer.FindMatchingGroups("Objects")[0];

            Say("MansionTeleportClip()");
            Engine.Frames(3);
            var played = System.Array.FindAll(Resources.FindObjectsOfTypeAll<AudioSource>(), a => a.clip == clip);
            Assert.Single(played);
            Assert.True(played[0].isPlaying);
            Assert.Same(objects, played[0].outputAudioMixerGroup);
            Engine.Frames(60);
            Assert.True(played[0] == null);                                 // gone once the clip has played
        }

        [Fact]
        public void AddItem_puts_the_loaded_item_in_the_inventory_with_a_hud_notice_and_throws_on_a_bad_path()
        {
            Start.StartTests.NewGame();
            var bat = ScriptableObject.CreateInstance<Item>();
            bat.name = "Bat";
            bat.nameCode = "_Bat";
            bat.normalIcon = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.one * 0.5f);
            // The slot read back below at (0, 1) is the one this item position places the bat in.
            bat.itemPosition = new ItemPosition(ItemPosition.TabsEnum.Inventary, 1);
            Engine.Assets["Inventory Items/Bat"] = bat;
            var toasts = HUDController.EventNotification.panel;
            // The notice count is recorded first, so the one new notice is the last child and its
            // icon can be compared with the bat's.
            int before = toasts.childCount;
            var logs = Logs();

            // The second AddItem names a path with no asset behind it and is expected to log an
            // exception. The first still adds one bat.
            Say("AddItem(Inventory Items/Bat); AddItem(Inventory Items/Nothing)");
            Engine.Frames(3);
            var slot = GUIController.InventaryController.GetSlot<ItemSlot>(0, 1);
            Assert.Same(bat, slot.Item);
            Assert.Equal(1, slot.Quantity);
            Assert.Equal(before + 1, toasts.childCount);
            Assert.Same(bat.normalIcon, toasts.GetChild(toasts.childCount - 1).Find("Panel/Image").GetComponent<UnityEngine.UI.Image>().sprite);
            Assert.Contains(logs, l => l.StartsWith("Exception") && l.Contains("La ruta del item"));

            DialogueManager.StopConversation();                      // a line with no text ends with its AddItem
            var ui = Window<CSUICutsceneDialogue>();
            var db = Database("Gift");
            var c = Conversation(db, 31, "Test/Gift");
            // An empty-text line whose only command is AddItem must still move on to the After
            // line.
            Entry(c, 1, 2, "", 0).Sequence = "AddItem(Inventory Items/Bat)";
            Entry(c, 2, 2, "After.", 1);
            DialogueManager.AddDatabase(db);
            DialogueManager.StartConversation("Test/Gift");
            Engine.Frames(10);
            Assert.Equal("After.", ui.dialogue.npcSubtitle.line.text);
        }

        [Fact]
        public void PlayCutscene_plays_the_subjects_cutscene_through_its_trigger_and_logs_a_subject_without_one()
        {
            Start.StartTests.NewGame();
            var cutscene = Cutscenes.CutsceneBuild.NewCutscene("Kitchen", 1f);
            var trigger = cutscene.gameObject.AddComponent<CutsceneTrigger2D>();
            trigger.cutscene = cutscene;
            // With the start method set to None, only the command can start the cutscene. Its
            // questName is set to Success when it plays, and Poster, which has no trigger, logs an
            // error naming the command class.
            trigger.startMethod = StartMethod.None;
            trigger.questName = "See the kitchen";
            Set(trigger, "_uniqueID", "kitchen-trigger");
            cutscene.gameObject.SetActive(true);
            new GameObject("Poster");
            var logs = Logs();

            Say("PlayCutscene(Poster); PlayCutscene(Kitchen)");
            Engine.Frames(3);
            Assert.False(DialogueManager.IsConversationActive);      // the trigger stops the conversation
            Assert.Equal(Cutscene.CutsceneState.Playing, cutscene.State);
            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("See the kitchen"));
            Assert.Contains(logs, l => l.StartsWith("Error") && l.Contains("SequencerCommandPlayCutscene"));
        }

        [Fact]
        public void SetViewDirection_turns_an_npc_by_its_diagonals_and_an_actor_by_its_sides()
        {
            Game(GameManager.States.InGameCutscene);
            // The NPC comes from the cutscene builder. Matt is built inactive with Sprite and
            // Shadow renderers before ActorController is added, so the controller finds them when
            // it enables.
            var npc = Cutscenes.CutsceneBuild.Npc("Kevin", 0f, 0f);
            var actor = new GameObject("Matt");
            actor.SetActive(false);
            Child(actor.transform, "Sprite").AddComponent<SpriteRenderer>();
            Child(actor.transform, "Shadow").AddComponent<SpriteRenderer>();
            var matt = actor.AddComponent<ActorController>();
            actor.AddComponent<CrossingSouls.ObjectWorldPosition>();
            actor.AddComponent<ActorAnimation>();
            actor.SetActive(true);
            var logs = Logs();

            // For the NPC, the lowercase diagonal downright becomes (1, -1). For the actor, Left
            // becomes Vector2.left. Nobody matches no object and only logs.
            Say("SetViewDirection(downright, Kevin); SetViewDirection(Left, Matt); SetViewDirection(Up, Nobody)");
            Engine.Frames(3);
            Assert.Equal(new Vector2(1f, -1f), npc.ViewDirection);
            Assert.Equal(Vector2.left, matt.ViewDirection);
            Assert.Contains(logs, l => l.Contains("No se encontro el gameObject de nombre Nobody"));
        }

        [Fact]
        public void Teleport_loads_the_level_at_the_origins_door_or_in_the_given_state()
        {
            Start.StartTests.NewGame();
            Engine.Frames(60); // the level's own load ends
            Levels.LevelTests.AddSecondLevel();

            // The first form names the level, leaves the second argument empty and names a door,
            // and the hero must end within 1 unit of (3, 8). The later form names the first level
            // with the playing state. RunUntil keeps stepping until the scene and game state
            // match.
            Say("Teleport(lv02, , fromFirst, 0.1, 0.1)");
            Assert.True(Start.StartTests.RunUntil(() => SceneManager.GetActiveScene().name == "lv02" && GameManager.State == GameManager.States.Playing));
            var feet = PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowTransform.position;
            Assert.True(Vector2.Distance(new Vector2(3f, 8f), feet) < 1f);   // at the door's exit point

            Engine.Frames(60);
            var db = Database("Back");
            Entry(Conversation(db, 21, "Test/Back"), 1, 2, "Back we go.", 0).Sequence = "Teleport(" + Boot.FirstLevel + ", playing)";
            DialogueManager.AddDatabase(db);
            DialogueManager.StartConversation("Test/Back");
            Assert.True(Start.StartTests.RunUntil(() => SceneManager.GetActiveScene().name == Boot.FirstLevel && GameManager.State == GameManager.States.Playing));
        }
    }
}
