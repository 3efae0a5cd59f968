/*
 * Runs a scripted camera pan and the dead Charlie ghost inside a game set up by PlayingGame. The
 * pan test switches the game manager between InGameCutscene and Playing to show the cinematic
 * waiting, then taking over the state and handing it back. The ghost test moves the hero's parent
 * and, one frame later, reads the ghost's position, the alpha of both sprites and the animator
 * value the ghost copies.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls.Player;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;
using static Parts;

namespace Tests.Cutscenes
{
    public class CinematicTests : EngineTest
    {
        /// <summary>
        /// Built inactive so the target and all three events are set before Unity's activation
        /// callbacks run. The target is a 0.5 s linear ease followed by a 0.5 s hold.
        /// </summary>
        static CSCinematic Pan(Transform to)
        {
            var go = new GameObject("Cinematic");
            go.SetActive(false);
            var cinematic = go.AddComponent<CSCinematic>();
            cinematic.target = new CinematicTarget { TargetTransform = to, EaseInDuration = 0.5f, HoldDuration = 0.5f, EaseType = EaseType.Linear };
            cinematic.OnCinematicStarted = new UnityEvent();
            cinematic.OnCinematicTargetReached = new CinematicEvent();
            cinematic.OnCinematicFinished = new UnityEvent();
            go.SetActive(true);
            return cinematic;
        }

        [Fact]
        public void ScriptedPanWaitsForPlayingThenMovesTheCameraToItsTargetInACutsceneState()
        {
            PlayingGame();
            var camera = MainCamera();
            // Disabling the camera's follow leaves the cinematic as the only thing that can move
            // it.
            camera.enabled = false;
            var cinematic = Pan(Point("Statue", 8f, 4f));
            // Set to -1 so that the index 0 checked later can only come from the target-reached
            // event.
            int reached = -1;
            cinematic.OnCinematicTargetReached.AddListener(i => reached = i);

            GameManager.ChangeState(GameManager.States.InGameCutscene);
            cinematic.Play();
            Engine.Frames(5);
            // While the state is InGameCutscene the cinematic holds, so the camera stays at its
            // starting origin.
            Assert.Equal(Vector2.zero, (Vector2)camera.transform.position); // waits for Playing

            GameManager.ChangeState(GameManager.States.Playing);
            Engine.Frames(2);
            // Two frames after Playing resumes, the cinematic has put the game back into
            // InGameCutscene.
            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
            Engine.Frames(35);
            // Past the 0.5 s ease the camera sits exactly on the statue, and the single target
            // reports index 0.
            Assert.Equal(new Vector2(8f, 4f), (Vector2)camera.transform.position);
            Assert.Equal(0, reached);

            Engine.Frames(35);
            // After the 0.5 s hold the cinematic hands the state back to Playing.
            Assert.Equal(GameManager.States.Playing, GameManager.State);
        }

        [Fact]
        public void DeadCharlieGhostFollowsTheHeroAndCrossFadesAsHeWalksUp()
        {
            PlayingGame();
            var hero = PlayerManager.Instance.ActiveCharacter;
            var world = hero.Parent.PlayerWorldPosition;
            var go = new GameObject("DeadCharlie");
            go.SetActive(false);
            var ghostAnimator = go.AddComponent<Animator>();
            var ghost = Child(go.transform, "Sprite").AddComponent<SpriteRenderer>();
            // With distance 4, a rise of 2 gives 2 / 4 = 0.5 alpha to both sprites. A total rise
            // of 5, past 4, leaves the ghost at 1 and the hero at 0, as the asserts below expect.
            // The sideways shift of 1 plays no part in those values.
            Set(go.AddComponent<DeadCharlieController>(), "distance", 4f);
            go.SetActive(true);
            Engine.Frames(2);

            // The ghost is expected to copy this vertical axis into its own animator.
            hero.CharacterAnimation.Animator.SetFloat("VerticalAxis", 1f);
            hero.Parent.transform.position += new Vector3(1f, 2f, 0f);
            Engine.Frames(1);
            Assert.Equal(hero.transform.position.x, go.transform.position.x);
            Assert.Equal(hero.transform.position.y, go.transform.position.y);
            Assert.Equal(0.5f, ghost.color.a, 2);
            Assert.Equal(0.5f, world.SpriteRenderer.color.a, 2);
            Assert.Equal(1f, ghostAnimator.GetFloat("VerticalAxis"));

            hero.Parent.transform.position += new Vector3(0f, 3f, 0f);
            Engine.Frames(1);
            Assert.Equal(1f, ghost.color.a);
            Assert.Equal(0f, world.SpriteRenderer.color.a);
        }
    }
}
