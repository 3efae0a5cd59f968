/*
 * Checks the game's camera controller against a real 2D camera. The first test drives target and
 * influence calls through GameManager.CSCamera and reads the results back from the camera's target
 * list and transform. The second plays a cutscene whose constant-shake item moves a camera that is
 * otherwise held still. Time moves only through Engine.Frames, so every position check depends on
 * how many frames have passed since the last call.
 */
using CinemaDirector;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class CameraControllerTests : EngineTest
    {
        [Fact]
        public void TheGamesCameraIsLinkedToTheMainCameraAndSetsTargetsAndInfluences()
        {
            Save.SaveKit.Managers();
            var camera = MainCamera();
            var a = Point("A", 4f, 0f);
            var b = Point("B", 0f, 4f);

            var controller = GameManager.CSCamera;
            // The controller handed out by the game manager must be the very component on the main
            // camera built just above, so the later calls act on that camera.
            Assert.Same(camera.GetComponent<CameraController>(), controller);

            controller.SetTargets(new[] { a, b }, 0f);
            Assert.Equal(2, camera.CameraTargets.Count);
            // SetTargets left two entries, but SetTarget replaces the whole list, which is why a
            // single entry for A is expected next.
            controller.SetTarget(a);
            Assert.Same(a, Assert.Single(camera.CameraTargets).TargetTransform);
            controller.AddTarget(b, 0.5f, 0.25f);
            // The third argument of AddTarget shows up as B's vertical influence.
            Assert.Equal(0.25f, camera.GetCameraTarget(b).TargetInfluenceV);
            controller.RemoveTarget(a);
            // After A is removed only B at (0, 4) remains, so the frames below follow B.
            Assert.Null(camera.GetCameraTarget(a));

            controller.MoveCameraInstantlyToPosition(new Vector2(-7f, 2f));
            Assert.Equal(new Vector2(-7f, 2f), (Vector2)camera.transform.position);

            Engine.Frames(120); // the camera follows its target
            // Starting from (-7, 2), the camera must end within 0.5 of B's position (0, 4) on both
            // axes.
            Assert.InRange(camera.transform.position.x, -0.5f, 0.5f);
            Assert.InRange(camera.transform.position.y, 3.5f, 4.5f);

            controller.ApplyInfluence(new Vector2(3f, 0f), 1f); // timed influence shifts the followed point
            Engine.Frames(40);
            // B sits at x 0, so an x above 1 can only come from the (3, 0) influence.
            Assert.True(camera.transform.position.x > 1f);
        }

        [Fact]
        public void ConstantShakeItemShakesTheCameraOverItsSpanAndStopsAtTheEnd()
        {
            Save.SaveKit.Managers();
            var camera = MainCamera();
            camera.enabled = false; // hold the camera still: only the shake moves it
            var cutscene = NewCutscene("Cutscene", 2f);
            // The shake fires at 0.1 s and lasts 0.5 s, ending at 0.6 s inside the 2 s cutscene; a
            // default preset is all it is given.
            var shake = Global<ConstantShakeGlobalEvent>(cutscene, 0.1f, 0.5f);
            shake.constantShake = ScriptableObject.CreateInstance<ConstantShakePreset>();
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(20);
            // The camera was built at x 0, y 0, so any offset here comes from the running shake.
            Assert.NotEqual(Vector2.zero, (Vector2)camera.transform.position);
            Engine.Frames(60); // ended at 0.6 s, faded out over timeToStop
            Assert.Equal(Vector2.zero, (Vector2)camera.transform.position);
        }
    }
}
