using CinemaDirector;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class AnimationItemTests : EngineTest
    {
        [Fact]
        public void LegacyAnimationItemsPlayTheClipAtTimelineTimeCrossFadeAndStop()
        {
            var actor = new GameObject("Kevin");
            var animation = actor.AddComponent<Animation>();
            var wave = new AnimationClip { name = "Wave", length = 0.5f };
            var cutscene = NewCutscene("Cutscene", 2f);
            var play = ForActor<PlayAnimationEvent>(cutscene, actor.transform, 0.2f, 1.5f);
            play.animationClip = wave;
            play.wrapMode = WrapMode.Once;
            var fade = play.TimelineTrack.transform;
            var crossFade = Child(fade, "CrossFade").AddComponent<CrossFadeAnimationEvent>();
            crossFade.Firetime = 1f;
            crossFade.Animation = "Wave";
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(31); // 0.5 s: 0.3 s into the clip
            Assert.Equal(0.5f, play.Duration);          // a Once clip cannot outlast itself
            Assert.Equal(WrapMode.Once, animation.wrapMode);
            Assert.InRange(animation["Wave"].time, 0.27f, 0.33f); // posed at timeline time

            Engine.Frames(12); // past 0.7 s: the action ended and stopped the clip
            Assert.Equal(0f, animation["Wave"].time);
            Assert.False(animation.isPlaying);

            Engine.Frames(20); // 1 s: the cross-fade event
            Assert.True(animation.IsPlaying("Wave"));
        }

        [Fact]
        public void AnimatorStateWeightItemPlaysTheStateOnItsLayerAloneAndLogsAMissingState()
        {
            var actor = new GameObject("Matt");
            var animator = actor.AddComponent<Animator>();
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            controller.AddState("Scared", null, null, 1);
            controller.AddState("Talking", null, null, 2);
            animator.runtimeAnimatorController = controller;
            var cutscene = NewCutscene("Cutscene", 1f);
            var weight = ForActor<PlayAnimatorStateWeight>(cutscene, actor.transform, 0.1f);
            weight.stateName = "Scared";
            weight.layer = 1;
            var missing = Child(weight.TimelineTrack.transform, "Missing").AddComponent<PlayAnimatorStateWeight>();
            missing.Firetime = 0.2f;
            missing.stateName = "Dancing";
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(20);
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Scared"));
            Assert.Equal(new[] { 0f, 1f, 0f }, new[] { animator.GetLayerWeight(0), animator.GetLayerWeight(1), animator.GetLayerWeight(2) });
            Assert.False(animator.GetCurrentAnimatorStateInfo(0).IsName("Dancing"));
        }

        [Fact]
        public void MecanimItemsSetTheActorsIkGoalAndWeight()
        {
            var actor = new GameObject("Chris");
            var animator = actor.AddComponent<Animator>();
            var cutscene = NewCutscene("Cutscene", 1f);
            var ik = ForActor<SetIKPositionAnimatorEvent>(cutscene, actor.transform, 0.1f);
            ik.Goal = AvatarIKGoal.RightHand;
            ik.GoalPosition = new Vector3(1f, 2f, 0f);
            var track = ik.TimelineTrack.transform;
            var ikWeight = Child(track, "IKWeight").AddComponent<SetIKPositionWeightAnimatorEvent>();
            ikWeight.Goal = AvatarIKGoal.RightHand;
            ikWeight.Value = 0.75f;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(10);
            Assert.Equal(new Vector3(1f, 2f, 0f), animator.GetIKPosition(AvatarIKGoal.RightHand));
            Assert.Equal(0.75f, animator.GetIKPositionWeight(AvatarIKGoal.RightHand));
        }
    }
}
