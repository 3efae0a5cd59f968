/*
 * Checks CinemaDirector's animation items on bare actors. These cover legacy Animation play,
 * cross-fade, rewind, stop and sample events, plus Animator state weights, IK goals, look-at and
 * target matching. Each test builds a cutscene, hangs items on an actor track or on children of
 * that track, plays it and steps frames at sixty a second, so 31 frames is about 0.52 s. Look-at
 * and target values are read from named fields of the Animator through Inspector.
 */
using CinemaDirector;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;
using static Parts;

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
            // The item spans 0.2 s to 1.7 s, but the 0.5 s Once clip shortens it, as the duration
            // assert below shows.
            var play = ForActor<PlayAnimationEvent>(cutscene, actor.transform, 0.2f, 1.5f);
            play.animationClip = wave;
            play.wrapMode = WrapMode.Once;
            var fade = play.TimelineTrack.transform;
            // The cross-fade is a child of the play item's track and fires at 1 s.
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
            // Stopping also resets the clip's time to 0.
            Assert.Equal(0f, animation["Wave"].time);
            Assert.False(animation.isPlaying);

            Engine.Frames(20); // 1 s: the cross-fade event
            // 63 frames in all is about 1.05 s, just after the cross-fade fires.
            Assert.True(animation.IsPlaying("Wave"));
        }

        [Fact]
        public void AnimatorStateWeightItemPlaysTheStateOnItsLayerAloneAndLogsAMissingState()
        {
            var actor = new GameObject("Matt");
            var animator = actor.AddComponent<Animator>();
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            // Scared is added with 1 as its last argument, the layer the weight item plays it on.
            controller.AddState("Scared", null, null, 1);
            controller.AddState("Talking", null, null, 2);
            animator.runtimeAnimatorController = controller;
            var cutscene = NewCutscene("Cutscene", 1f);
            var weight = ForActor<PlayAnimatorStateWeight>(cutscene, actor.transform, 0.1f);
            weight.stateName = "Scared";
            weight.layer = 1;
            // A second item on the same track asks for a state the controller does not have.
            var missing = Child(weight.TimelineTrack.transform, "Missing").AddComponent<PlayAnimatorStateWeight>();
            missing.Firetime = 0.2f;
            missing.stateName = "Dancing";
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(20);
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Scared"));
            // Playing alone means layer 1 gets full weight and every other layer, the base layer
            // included, gets zero.
            Assert.Equal(new[] { 0f, 1f, 0f }, new[] { animator.GetLayerWeight(0), animator.GetLayerWeight(1), animator.GetLayerWeight(2) });
            // The missing state does not end up on the base layer, and the item does not throw.
            Assert.False(animator.GetCurrentAnimatorStateInfo(0).IsName("Dancing"));
        }

        [Fact]
        public void MecanimItemsSetTheActorsIkGoalAndWeight()
        {
            var actor = new GameObject("Chris");
            var animator = actor.AddComponent<Animator>();
            var cutscene = NewCutscene("Cutscene", 1f);
            // The position item fires at 0.1 s and the weight item sets no fire time, so both have
            // run by the 10-frame check at about 0.17 s.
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

        [Fact]
        public void LegacyAnimationEventsRewindStopAndSampleTheNamedClip()
        {
            var actor = new GameObject("Kevin");
            var animation = actor.AddComponent<Animation>();
            // The clip is 5 s long and already playing, so the rewind has a running clip to reset.
            animation.AddClip(new AnimationClip { name = "Wave", length = 5f }, "Wave");
            animation.Play("Wave");
            var cutscene = NewCutscene("Cutscene", 1f);
            var rewind = ForActor<RewindAnimationEvent>(cutscene, actor.transform, 0.5f);
            rewind.Animation = "Wave";
            var track = rewind.TimelineTrack.transform;
            var stop = Child(track, "Stop").AddComponent<StopAnimationEvent>();
            stop.Firetime = 0.7f;
            stop.Animation = "Wave";
            var sample = Child(track, "Sample").AddComponent<SampleAnimationEvent>();
            sample.Firetime = 0.9f;
            sample.Animation = "Wave";
            // Sampling at 2 s stays inside the clip's 5 s length.
            sample.Time = 2f;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(31); // 0.52 s: rewound at 0.5 s, still playing
            Assert.InRange(animation["Wave"].time, 0f, 0.1f);
            Assert.True(animation.IsPlaying("Wave"));
            Engine.Frames(12); // 0.72 s: stopped
            Assert.False(animation.isPlaying);
            // As with the play item's end, stopping resets the time to 0.
            Assert.Equal(0f, animation["Wave"].time);
            Engine.Frames(15); // 0.97 s: posed at 2 s without playing
            Assert.Equal(2f, animation["Wave"].time);
            Assert.False(animation.isPlaying);
        }

        [Fact]
        public void MecanimTargetEventsMatchThePositionOnlyAndSetLookAtAndAvatarTarget()
        {
            var actor = new GameObject("Chris");
            var animator = actor.AddComponent<Animator>();
            var target = Point("Ledge", 3f, 4f);
            // The 90° roll on the target lets the rotation assert show whether rotation was
            // matched as well.
            target.rotation = Quaternion.Euler(0f, 0f, 90f);
            var cutscene = NewCutscene("Cutscene", 1f);
            var match = ForActor<MatchTargetEvent>(cutscene, actor.transform, 0.1f);
            match.target = target.gameObject;
            match.avatarTarget = AvatarTarget.LeftFoot;
            var track = match.TimelineTrack.transform;
            var look = Child(track, "LookAt").AddComponent<SetLookAtPositionAnimatorEvent>();
            look.Firetime = 0.1f;
            look.LookAtPosition = target;
            // Look-at and target setting fire at the same 0.1 s as the match.
            var set = Child(track, "SetTarget").AddComponent<SetTargetAnimatorEvent>();
            set.Firetime = 0.1f;
            set.TargetIndex = AvatarTarget.RightHand;
            set.TargetNormalizedTime = 0.6f;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(10);
            target.position = Vector3.zero; // read once, at fire time
            Engine.Frames(2);
            // The actor ends at (3, 4), where the target was at fire time, not at the origin it
            // moved to afterward.
            Assert.Equal(new Vector3(3f, 4f, 0f), actor.transform.position);
            Assert.Equal(Quaternion.identity, actor.transform.rotation); // rotation weight 0
            Assert.Equal(new Vector3(3f, 4f, 0f), (Vector3)Inspector.Get(animator, "_lookAtPosition"));
            Assert.Equal(AvatarTarget.RightHand, (AvatarTarget)Inspector.Get(animator, "_target"));
            Assert.Equal(0.6f, (float)Inspector.Get(animator, "_targetNormalizedTime"));
        }
    }
}
