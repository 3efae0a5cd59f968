/*
 * Plays cutscenes built in code to check two behaviours. First, with the reset-on-finish
 * component, a finished cutscene restores what its items changed, and a second play captures
 * whatever state it finds at that moment. Second, a transform curve clip seeds flat curves from
 * its members' current values and then drives those members while the cutscene plays.
 */
using CinemaDirector;
using CrossingSouls.Audio;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class CutscenePlayTests : EngineTest
    {
        [Fact]
        public void ResetOnFinishMakesAReplayCacheTheStateItFindsThen()
        {
            var audio = Audio();
            audio.ChangeMusicClip(Clip("town"));
            var cutscene = NewCutscene("Cutscene", 0.5f);
            // Reset-on-finish lets the second Play cache the music anew, so its revert restores
            // forest rather than town.
            cutscene.gameObject.AddComponent<CutsceneResetInitalizedOnFinish>();
            Global<ChangeMusicClip>(cutscene, 0.1f).newAudio = Clip("chase");
            cutscene.gameObject.SetActive(true);
            cutscene.Play();
            Engine.Frames(40);
            // When the first run ends, the switch to chase is undone.
            Assert.Equal("town", audio.MusicClip.name);

            audio.ChangeMusicClip(Clip("forest"));
            cutscene.Play();
            Engine.Frames(20);
            // The item at 0.1 s has fired again on the replay.
            Assert.Equal("chase", audio.MusicClip.name);
            Engine.Frames(20);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            Assert.Equal("forest", audio.MusicClip.name);
        }

        [Fact]
        public void CurveClipWithTransformStartsFlatAtTheMembersValuesAndSkipsNaN()
        {
            var actor = new GameObject("Charlie");
            actor.transform.localPosition = new Vector3(2f, 3f, 0f);
            var sprite = actor.AddComponent<SpriteRenderer>();
            sprite.color = new Color(1f, 0.5f, 0.25f, 1f);
            var cutscene = NewCutscene("Cutscene", 2f);
            var clip = ForActor<CinemaActorClipCurveTransforms>(cutscene, actor.transform, 0.5f, 1f);
            // Each member added gets one curve per component, keyed flat at the clip's start of
            // 0.5 s and end of 1.5 s with the member's current value.
            clip.AddClipCurveData(actor.transform, "localPosition", true, PropertyTypeInfo.Vector3);
            clip.AddClipCurveData(sprite, "color", true, PropertyTypeInfo.Color);
            var mover = actor.AddComponent<MoveTransform>();
            mover.enabled = false;
            mover.speed = float.NaN;
            // The speed is NaN, and the count of two below shows this member is not added.
            clip.AddClipCurveData(mover, "speed", false, PropertyTypeInfo.Float);

            Assert.Equal(2, clip.CurveData.Count);
            var position = clip.CurveData[0];
            Assert.Equal(new[] { 0.5f, 1.5f }, new[] { position.Curve1.keys[0].time, position.Curve1.keys[1].time });
            Assert.Equal(new[] { 2f, 2f }, new[] { position.Curve1.keys[0].value, position.Curve1.keys[1].value });
            // Curve2 of the position carries y = 3, and Curve3 of the colour carries blue = 0.25,
            // flat across the span.
            Assert.Equal(3f, position.Curve2.Evaluate(1f));
            Assert.Equal(0.25f, clip.CurveData[1].Curve3.Evaluate(1f));

            // the clip drives the members along its curves while the cutscene plays
            position.Curve1 = AnimationCurve.Linear(0.5f, 2f, 1.5f, 6f);
            cutscene.gameObject.SetActive(true);
            cutscene.Play();
            Engine.Frames(61);
            // Sixty-one frames are expected to land near 1 s, the clip's midpoint, where x is
            // halfway from 2 to 6, about 4, while y stays on its flat 3.
            Assert.InRange(actor.transform.localPosition.x, 3.8f, 4.2f);
            Assert.Equal(3f, actor.transform.localPosition.y);
        }
    }
}
