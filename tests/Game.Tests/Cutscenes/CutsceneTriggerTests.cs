/*
 * Checks the trigger components that start a cutscene when a realm player's interactive area
 * enters a 2D zone, when the trigger starts, or on a direct Play call with fades. Zone builds a
 * scene's cutscene object: the cutscene, its show and hide lists, and a trigger configured through
 * serialized fields. Player builds a player at x 10, outside the 2-by-2 zone at the origin. The
 * tests move the player's transform, step frames, and then follow the game state, the cutscene
 * state, the quest log and the actor shown on start.
 */
using CinemaDirector;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;
using static Parts;

namespace Tests.Cutscenes
{
    public class CutsceneTriggerTests : EngineTest
    {
        // The cutscene object of a scene: the cutscene, its start/finish lists and its trigger zone at the origin.
        static T Zone<T>(out Cutscene cutscene, out Transform shownOnStart) where T : MonoBehaviour
        {
            // The 0.5 s duration is what the tests' 40-frame waits are meant to run past.
            cutscene = NewCutscene("Cutscene", 0.5f);
            var go = cutscene.gameObject;
            shownOnStart = new GameObject("Actor").transform;
            // The actor starts hidden so that showing it on start and hiding it on finish can both
            // be seen.
            shownOnStart.gameObject.SetActive(false);
            var ccs = go.AddComponent<CutsceneCrossingSouls>();
            Set(ccs, "enableOnStart", new[] { shownOnStart });
            Set(ccs, "disableOnFinish", new[] { shownOnStart });
            var trigger = go.AddComponent<T>();
            // The collider is fetched after adding T, so it is expected to come with the trigger
            // component. It is 2 by 2 around the origin: a player at x 10 is outside and one at 0
            // is inside.
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            Set(trigger, "startMethod", StartMethod.OnTrigger);
            Set(trigger, "cutscene", cutscene);
            // Entering completes this quest, and when the cutscene finishes the game moves to
            // Saving rather than back to Playing.
            Set(trigger, "questName", "Enter the house");
            Set(trigger, "onFinished", GameManager.States.Saving);
            // The id differs per trigger type, so the living and Duat zones built in one test do
            // not share it.
            Set(trigger, "_uniqueID", "trigger-" + typeof(T).Name);
            // Activated last so the trigger starts with every field already set.
            go.SetActive(true);
            return trigger;
        }

        // A realm player whose interactive area (tag Player, layer InteractiveArea) starts away from the zone.
        static Transform Player(Realms realm)
        {
            var player = new GameObject("Chris");
            player.AddComponent<RealmPlayer>().Realm = realm;
            var area = Child(player.transform, "InteractiveArea");
            area.tag = "Player";
            // The tag and layer mark this child as what the zone reacts to, and its trigger circle
            // is what overlaps the zone.
            area.layer = LayerMask.NameToLayer("InteractiveArea");
            area.AddComponent<CircleCollider2D>().isTrigger = true;
            player.transform.position = new Vector3(10f, 0f, 0f);
            return player.transform;
        }

        [Fact]
        public void LivingPlayerEnteringTheZonePlaysTheCutsceneOnceAndFinishesInItsState()
        {
            Save.SaveKit.Managers();
            Zone<CutsceneTrigger2D>(out var cutscene, out var actor);
            var player = Player(Realms.Living);
            // Lets the new objects start before the player moves in.
            Engine.Frames(2);

            player.position = Vector3.zero;
            Engine.Frames(3);

            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
            Assert.Equal(Cutscene.CutsceneState.Playing, cutscene.State);
            Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Enter the house"));
            // The actor listed for enabling on start is now shown.
            Assert.True(actor.gameObject.activeSelf);

            Engine.Frames(40);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            Assert.Equal(GameManager.States.Saving, GameManager.State);
            // On finish the game reaches the Saving state set in Zone, and the actor is hidden
            // again.
            Assert.False(actor.gameObject.activeSelf);

            // only once: leaving and entering again does not replay it
            player.position = new Vector3(10f, 0f, 0f);
            Engine.Frames(3);
            player.position = Vector3.zero;
            Engine.Frames(3);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            // The cutscene stays inactive and the state stays Saving, so the second entry was
            // ignored.
            Assert.Equal(GameManager.States.Saving, GameManager.State);
        }

        [Fact]
        public void EachZonePlaysForItsOwnRealmOnly()
        {
            Save.SaveKit.Managers();
            Zone<CutsceneTrigger2D>(out var living, out _);
            var duatPlayer = Player(Realms.Duat);
            Engine.Frames(2);
            duatPlayer.position = Vector3.zero;
            Engine.Frames(3);
            // A Duat player inside the living zone does not start it.
            Assert.Equal(Cutscene.CutsceneState.Inactive, living.State);

            // The Duat zone is built with the Duat player already inside it, and it starts within
            // three frames while the living zone stays idle.
            Zone<CutsceneTrigger2DDuat>(out var duat, out var actor);
            Engine.Frames(3);
            Assert.Equal(Cutscene.CutsceneState.Playing, duat.State);
            Assert.Equal(Cutscene.CutsceneState.Inactive, living.State);
            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
            Assert.True(actor.gameObject.activeSelf);
        }
    
        [Fact]
        public void PlayWithFadesWaitsForTheFadeInHidesThePlayerAndShowsHimAfterTheFadeOut()
        {
            PlayingGame();
            var trigger = Zone<CutsceneTrigger2D>(out var cutscene, out _);
            trigger.makeFadesOutSideCutscene = true;
            trigger.fadeInTime = trigger.fadeOutTime = 0.5f;
            // Playing as the finish state makes the hand-back after the fade-out visible.
            trigger.onFinished = GameManager.States.Playing;
            var player = PlayerManager.Instance.gameObject;

            trigger.Play();
            Engine.Frames(10);
            // Ten frames in, the fade-in is still running, so neither the state nor the cutscene
            // has changed.
            Assert.Equal(GameManager.States.Playing, GameManager.State);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);

            Engine.Frames(25); // faded in
            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
            Assert.Equal(Cutscene.CutsceneState.Playing, cutscene.State);
            // While the cutscene plays the player's object is inactive.
            Assert.False(player.activeSelf);

            Engine.Frames(30); // finished: the player is back, the state waits for the fade-out
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            Assert.True(player.activeSelf);
            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
            Engine.Frames(35);
            // Only after the 0.5 s fade-out does the state become onFinished, Playing.
            Assert.Equal(GameManager.States.Playing, GameManager.State);
        }
    
        [Fact]
        public void AnOnStartTriggerPlaysWhenItStartsAndOneNotOnlyOnceReplaysOnEachEntry()
        {
            Save.SaveKit.Managers();
            var cutscene = NewCutscene("Intro", 0.2f);
            cutscene.gameObject.AddComponent<CutsceneCrossingSouls>();
            var onStart = cutscene.gameObject.AddComponent<CutsceneTrigger2D>();
            // OnStart plays the cutscene as soon as the trigger starts, with no player or zone
            // involved.
            onStart.startMethod = StartMethod.OnStart;
            onStart.cutscene = cutscene;
            onStart.onFinished = GameManager.States.Saving;
            Set(onStart, "_uniqueID", "intro");
            cutscene.gameObject.SetActive(true);
            Engine.Frames(2);
            Assert.Equal(Cutscene.CutsceneState.Playing, cutscene.State);
            Engine.Frames(20);
            Assert.Equal(GameManager.States.Saving, GameManager.State);

            var trigger = Zone<CutsceneTrigger2D>(out var again, out _);
            // With onlyOnce false, each pass of the loop enters, sees the cutscene play, then
            // leaves and waits past its end, and this happens twice.
            trigger.onlyOnce = false;
            var player = Player(Realms.Living);
            for (int i = 0; i < 2; i++)
            {
                player.position = Vector3.zero;
                Engine.Frames(3);
                Assert.Equal(Cutscene.CutsceneState.Playing, again.State);
                player.position = new Vector3(10f, 0f, 0f);
                Engine.Frames(40);
                Assert.Equal(Cutscene.CutsceneState.Inactive, again.State);
            }
        }
    }
}
