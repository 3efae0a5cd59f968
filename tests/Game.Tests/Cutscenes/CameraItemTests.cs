/*
 * Plays small cutscenes whose global-track items act on the main 2D camera or on scene objects.
 * The tests then check the camera's target list, position and pixel-perfect zoom, a panned
 * transform, a trigger influence area and the hero's position. Each check is made both while the
 * cutscene runs and after it has ended and reverted. Each test activates the cutscene object
 * before calling Play. Each assertion is placed by frame count relative to the items' fire times
 * and spans.
 */
using CinemaDirector;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class CameraItemTests : EngineTest
    {
        [Fact]
        public void AddCameraTargetsAddsEachTargetOnceAndReweightsItWhenListedAgainThenTheCutsceneRevertsThem()
        {
            var camera = MainCamera();
            var a = Point("A", 4f, 0f);
            var b = Point("B", 0f, 4f);
            var cutscene = NewCutscene("Cutscene", 1f);
            Global<AddCameraTargets>(cutscene, 0.1f).targets = new[] { new CameraTarget { TargetTransform = a }, new CameraTarget { TargetTransform = b } };
            // The second item lists A again with half influence and B plainly. A is expected to be
            // reweighted rather than added twice, and B keeps its full influence of 1.
            Global<AddCameraTargets>(cutscene, 0.3f).targets = new[] { new CameraTarget { TargetTransform = a, TargetInfluenceH = 0.5f, TargetInfluenceV = 0.5f }, new CameraTarget { TargetTransform = b } };
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            // Thirty frames is where the test expects both items to have fired.
            Engine.Frames(30);
            Assert.Equal(2, camera.CameraTargets.Count);
            Assert.Equal(0.5f, camera.GetCameraTarget(a).TargetInfluenceH);
            Assert.Equal(1f, camera.GetCameraTarget(b).TargetInfluenceH);

            Engine.Frames(40);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            // The camera started with no targets, so once the 1 s cutscene is inactive and its
            // items are reverted, the list is empty again.
            Assert.Empty(camera.CameraTargets);
        }

        [Fact]
        public void TargetEventsAddSnapRemoveAndZoomTheCamera()
        {
            var camera = MainCamera();
            var npc = Point("Npc", 6f, 2f);
            var door = Point("Door", -3f, 1f);
            var cutscene = NewCutscene("Cutscene", 1f);
            var snap = Global<AddCameraTargetInstantly>(cutscene, 0.1f);
            snap.targetTransform = npc;
            // destroyCameraTargets is expected to clear the Player target added below, so only the
            // NPC remains after the snap.
            snap.destroyCameraTargets = true;
            // Finalize keeps each target change when the cutscene ends, unlike the zoom item,
            // which sets no revert mode.
            snap.runtimeRevertMode = CinemaDirector.RevertMode.Finalize;
            var add = Global<AddCameraTarget>(cutscene, 0.3f);
            add.targetTransform = door;
            add.runtimeRevertMode = CinemaDirector.RevertMode.Finalize;
            var remove = Global<RemoveCameraTarget>(cutscene, 0.4f);
            remove.targetTransform = npc;
            remove.runtimeRevertMode = CinemaDirector.RevertMode.Finalize;
            var zoom = Global<ChangeCameraZoom>(cutscene, 0.1f);
            zoom.zoom = 2;
            // Player is a target before Play, so the single-NPC check shows the snap cleared
            // existing targets.
            camera.AddCameraTarget(Point("Player", 0f, 0f));
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(12);
            Assert.Same(npc, Assert.Single(camera.CameraTargets).TargetTransform);
            // The snap puts the camera at the NPC's x of 6, checked to one decimal place, within a
            // few frames rather than easing over time.
            Assert.Equal(6f, camera.transform.position.x, 1);
            Assert.Equal(2, camera.GetComponent<ProCamera2DPixelPerfect>().Zoom);

            Engine.Frames(24);
            // The door is added at 0.3 s and the NPC is removed at 0.4 s, leaving only the door.
            Assert.Same(door, Assert.Single(camera.CameraTargets).TargetTransform);

            Engine.Frames(40);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            Assert.Equal(1, camera.GetComponent<ProCamera2DPixelPerfect>().Zoom); // the zoom is reverted
            Assert.Same(door, Assert.Single(camera.CameraTargets).TargetTransform); // finalized targets stay
        }

        [Fact]
        public void PanMovesItsTargetAlongTheEasedPathOverTheSpan()
        {
            var point = Point("CameraPoint", 9f, 9f);
            var cutscene = NewCutscene("Cutscene", 2f);
            // The pan spans 0 s to 1 s of a 2 s cutscene; the point starts at (9, 9), so any
            // position near the path comes from the pan.
            var pan = Global<Pan>(cutscene, 0f, 1f);
            pan.target = point;
            pan.initPosition = Point("From", 0f, 0f);
            pan.endPosition = Point("To", 10f, -4f);
            pan.ease = EaseType.Linear;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(31);
            // With a linear ease, the middle of the span is halfway from (0, 0) to (10, -4), that
            // is (5, -2), and the ranges allow about 0.5 and 0.2 around it.
            Assert.InRange(point.position.x, 4.5f, 5.5f);
            Assert.InRange(point.position.y, -2.2f, -1.8f);
        }
    
        [Fact]
        public void TimedInfluenceShowsTheInfluenceForItsSpanAndShrinksItBeforeTheEnd()
        {
            var area = new GameObject("Influence");
            var influence = area.AddComponent<ProCamera2DTriggerInfluence>();
            influence.InfluenceSmoothness = 0.25f;
            var cutscene = NewCutscene("Cutscene", 2f);
            // The influence runs from 0.2 s to 1.2 s. With a smoothness of 0.25, the test expects
            // the shrink to start in the last 0.25 s, from about 0.95 s.
            Global<TimedInfluence>(cutscene, 0.2f, 1f).influence = influence;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(2);
            Assert.False(area.activeSelf);          // hidden until its fire time
            Engine.Frames(30);
            Assert.True(area.activeSelf);
            Assert.Equal(1f, area.transform.localScale.x);
            Engine.Frames(30);                      // 1.0 s: inside the last 0.25 s it shrinks
            Assert.True(area.transform.localScale.x < 1f);
            Engine.Frames(20);
            // Past the 1.2 s end, the area is hidden again.
            Assert.False(area.activeSelf);
        }

        [Fact]
        public void RemoveCameraTargetsDropsTheListedTargetsAndTheCutsceneRevertsThem()
        {
            var camera = MainCamera();
            var a = Point("A", 4f, 0f);
            var b = Point("B", 0f, 4f);
            var player = Point("Player", 0f, 0f);
            // A, B, Player is the order the final assertion expects to get back.
            foreach (var t in new[] { a, b, player }) camera.AddCameraTarget(t);
            var cutscene = NewCutscene("Cutscene", 1f);
            Global<RemoveCameraTargets>(cutscene, 0.1f).targetsTransform = new[] { a, b };
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(12);
            Assert.Same(player, Assert.Single(camera.CameraTargets).TargetTransform);
            Engine.Frames(60);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            // The revert puts A and B back ahead of Player in their original positions, not
            // appended after it.
            Assert.Equal(new[] { a, b, player }, camera.CameraTargets.ConvertAll(t => t.TargetTransform));
        }

        [Fact]
        public void MovePlayerAndCameraToPutsTheHeroAndTheCameraAtThePoint()
        {
            PlayingGame();
            // Uses the camera the playing game already has if ProCamera2D.Instance is set, and
            // builds one otherwise.
            var camera = ProCamera2D.Instance != null ? ProCamera2D.Instance : MainCamera();
            var parent = CrossingSouls.Player.PlayerManager.Instance.ActiveCharacter.Parent;
            var cutscene = NewCutscene("Cutscene", 1f);
            var move = Global<MovePlayerAndCameraTo>(cutscene, 0.1f);
            move.position = new Vector2(9.6f, 3.2f);
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(10);
            // The shadow is the hero's feet, so it must land on the given point; the camera only
            // has to be within 0.5 of the sprite.
            Assert.True(Vector2.Distance(move.position, parent.PlayerWorldPosition.ShadowTransform.position) < 0.01f);
            Assert.True(Vector2.Distance(parent.PlayerWorldPosition.SpriteTransform.position, camera.transform.position) < 0.5f);
            // The hero's sprite must be the last entry in the camera's target list.
            Assert.Same(parent.PlayerWorldPosition.SpriteTransform, camera.CameraTargets[camera.CameraTargets.Count - 1].TargetTransform);
        }
    }
}
