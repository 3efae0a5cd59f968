/*
 * Plays CinemaDirector cutscenes built with the CutsceneBuild helpers against an NPC and an enemy,
 * stepping frames at sixty a second. The first test checks MoveTo's walk speed, end facing and
 * revert on finish. The second checks SetPositionAndLevel with feet placement and a finalized
 * revert, plus SetViewDirection on two actors.
 */
using CinemaDirector;
using CrossingSouls;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;
using static Parts;

namespace Tests.Cutscenes
{
    public class ActorItemTests : EngineTest
    {
        [Fact]
        public void MoveToWalksTheActorFromItsStartToTheEndThenFacesAndIsRevertedOnFinish()
        {
            var npc = Npc("Librarian", 20f, 20f);
            var cutscene = NewCutscene("Cutscene", 4f);
            var move = ForActor<MoveTo>(cutscene, npc.transform, 0.5f, 2f);
            move.initPosition = Point("From", 0f, 0f);
            move.endPosition = Point("To", 6f, 0f);
            move.facingOnFinish3_4 = ViewingDirections3_4.DownLeft;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            // Going from 0 to 6 over 2 s is 3 units a second. 91 frames is about 1.52 s, 1 s after
            // the 0.5 s start, so x ≈ 3.
            Engine.Frames(91); // 1 s into the walk at 3 units/s
            Assert.Equal(new Vector2(3f, 0f), npc.Velocity);
            Assert.InRange(npc.transform.position.x, 2.7f, 3.3f);
            Assert.Equal(0.5f, npc.transform.position.y, 2); // feet on the path

            // 161 frames in all, about 2.68 s, is past the walk's end at 2.5 s.
            Engine.Frames(70); // the walk ended
            Assert.Equal(Vector2.zero, npc.Velocity);
            Assert.InRange(npc.transform.position.x, 5.7f, 6.3f);
            Assert.Equal(new Vector2(-1f, -1f), npc.ViewDirection);

            // 251 frames, about 4.18 s, passes the 4 s cutscene, after which the NPC is expected
            // back at x = 20.
            Engine.Frames(90); // finished: place and facing reverted
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            Assert.Equal(20f, npc.transform.position.x, 2);
            Assert.NotEqual(new Vector2(-1f, -1f), npc.ViewDirection);
        }

        [Fact]
        public void SetPositionAndLevelPlacesTheActorOnItsFeetAtALevelAndSetViewDirectionTurnsIt()
        {
            Tests.Enemies.EnemyTests.Level();
            var npc = Npc("Kevin", 20f, 20f);
            var world = npc.GetComponent<ObjectWorldPosition>();
            var enemy = Tests.Enemies.EnemyTests.Enemy(Tests.Enemies.World.Center(2, 2), 3f);
            var cutscene = NewCutscene("Cutscene", 1f);
            var place = ForActor<SetPositionAndLevel>(cutscene, npc.transform, 0.1f);
            place.position = Point("Stairs", 2f, 3f);
            place.positionBasedOnFeet = true;
            place.level = 2;
            place.runtimeRevertMode = RevertMode.Finalize;
            var turn = Child(place.TimelineTrack.transform, "Turn").AddComponent<SetViewDirection>();
            turn.Firetime = 0.2f;
            turn.viewDirection3_4 = ViewingDirections3_4.UpRight;
            // The enemy's turn is checked through isFacingLeft instead of a view direction.
            ForActor<SetViewDirection>(cutscene, enemy.transform, 0.2f).viewDirection3_4 = ViewingDirections3_4.UpLeft;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            // 20 frames, about 0.33 s, passes both fire times, 0.1 s and 0.2 s.
            Engine.Frames(20);
            Assert.Equal(2f, npc.transform.position.x, 2);
            // Placing by feet at y = 3 puts the transform at 3.5, the same 0.5 offset the walk
            // test shows.
            Assert.Equal(3.5f, npc.transform.position.y, 2);
            Assert.Equal(2, world.ShadowLevel);
            Assert.Equal(2, world.CurrentLevel);
            Assert.Equal(new Vector2(1f, 1f), npc.ViewDirection);
            Assert.True(enemy.EnemyAnimation.isFacingLeft);

            Engine.Frames(60); // finished: the facing is reverted, the finalized place stays
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            Assert.NotEqual(new Vector2(1f, 1f), npc.ViewDirection);
            Assert.Equal(2f, npc.transform.position.x, 2);
        }
    }
}
