/*
 * Checks sounds that actors and entities play from animation events. Clips gives an actor one
 * animator state per event, named by its function name and int parameter. Play runs such a state
 * through a short cutscene item, so each sound is triggered by the same path the game's cutscenes
 * use. Chris's actor picks steps and splashes by the tile under it. An NPC plays clips on its SFX
 * child by the chance in each event's float parameter.
 */
using CrossingSouls;
using CrossingSouls.Entity;
using CrossingSouls.Entity.Core;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;

namespace Tests.AudioJobs
{
    /// <summary>Actor and entity sounds played from animation events.</summary>
    public class ActorAudioTests : EngineTest
    {
        /// <summary>
        /// A 0.1 s mono clip: 4410 samples at 44100 Hz.
        /// </summary>
        static AudioClip Clip(string name) { return AudioClip.Create(name, 4410, 1, 44100, false); }

        static AnimationEvent Event(float weight, int side = 0)
        {
            // The weight goes into the event's clip info, and the side into intParameter. A weight
            // of 0.2 stands for a layer that is off, so the call sounds nothing.
            return new AnimationEvent { intParameter = side, animatorClipInfo = new AnimatorClipInfo(null, weight) };
        }

        /// <summary>The actor's controller: an idle state, then a state per clip (named by its event and int), each clip
        /// sending its events as it plays.</summary>
        internal static void Clips(GameObject actor, params AnimationEvent[] events)
        {
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            foreach (var e in events)
            {
                // State names join the function name and int, for example
                // "PlayWalkingStepAudioClip1" for the right-foot step.
                var clip = new AnimationClip { name = e.functionName + e.intParameter, length = 0.5f };
                clip.AddEvent(e);
                controller.AddState(clip.name, clip);
            }
            actor.AddComponent<Animator>().runtimeAnimatorController = controller;
        }

        /// <summary>A cutscene's item plays the state on the actor, as its cutscenes do.</summary>
        internal static void Play(GameObject actor, string state)
        {
            var cutscene = Tests.Cutscenes.CutsceneBuild.NewCutscene(state, 0.2f);
            Tests.Cutscenes.CutsceneBuild.ForActor<PlayAnimatorStateWeight>(cutscene, actor.transform, 0f).stateName = state;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();
            // Two frames let the cutscene start the state and the clip's event fire.
            Engine.Frames(2);
        }

        [Fact]
        public void ActorStepsAndSplashesSoundByTheTileUnderItsShadow()
        {
            var map = Map();
            map.Map.SetTile(3, 3, 0, Water);
            Engine.Frame();

            var go = new GameObject("Chris actor");
            go.SetActive(false);
            go.AddComponent<ActorController>();
            go.AddComponent<ObjectWorldPosition>();
            var shadow = new GameObject("Shadow");
            shadow.transform.SetParent(go.transform, false);
            var foot = go.AddComponent<AudioSource>();
            var audio = go.AddComponent<ChrisActorAudio>();
            var container = ScriptableObject.CreateInstance<ChrisAudioContainer>();
            container.generalAudio = ScriptableObject.CreateInstance<GeneralAudioContainer>();
            container.generalAudio.footsteps = new System.Collections.Generic.List<Footstep>();
            // The only footstep entry is Wood. Foot and actor audio share one source, so isPlaying
            // reflects every sound below.
            container.generalAudio.footsteps.Add(new Footstep { tiletype = CrossingSouls.TileDev.TileSubtype.Wood,
                leftFeet = new[] { Clip("left") }, rightFeet = new[] { Clip("right") } });
            container.generalAudio.waterSplash = Clip("splash");
            container.climbingEnd = Clip("climb end");
            Inspector.Set(audio, "characterAudioContainer", container);
            Inspector.Set(audio, "footAudioSource", foot);
            Inspector.Set(audio, "actorAudioSource", foot);
            go.transform.position = Cell(1, 1);
            Clips(go, new AnimationEvent { functionName = "PlayWalkingStepAudioClip", intParameter = 1 },
                new AnimationEvent { functionName = "PlaySplashAudioClip" }, new AnimationEvent { functionName = "PlayEndClimbingAudioClip" });
            go.SetActive(true);

            // Called directly with weight 0.2, the step is skipped because its layer counts as
            // off.
            audio.PlayWalkingStepAudioClip(Event(0.2f)); // its animator layer is off
            Assert.False(foot.isPlaying);
            Play(go, "PlayWalkingStepAudioClip1");
            Assert.True(foot.isPlaying);
            foot.Stop();
            Play(go, "PlaySplashAudioClip0"); // no splash on a floor
            Assert.False(foot.isPlaying);
            Play(go, "PlayEndClimbingAudioClip0"); // Chris's own sounds
            Assert.True(foot.isPlaying);
            foot.Stop();

            // Cell 3, 3 is water: steps stay silent there and the splash plays.
            go.transform.position = Cell(3, 3);
            Play(go, "PlayWalkingStepAudioClip1"); // no steps in water
            Assert.False(foot.isPlaying);
            Play(go, "PlaySplashAudioClip0");
            Assert.True(foot.isPlaying);
        }

        [Fact]
        public void EntityPlaysTheEventsClipOnItsSfxChild()
        {
            var go = new GameObject("NPC");
            var sfx = new GameObject("SFX", typeof(AudioSource));
            sfx.transform.SetParent(go.transform, false);
            go.AddComponent<NPCAudio>();
            var source = sfx.GetComponent<AudioSource>();
            // Its idle loop's events: a sound of no chance, then a sure one.
            var idle = new AnimationClip { name = "Idle", length = 1f, isLooping = true };
            idle.AddEvent(new AnimationEvent { functionName = "PlayRandom", objectReferenceParameter = Clip("never"), floatParameter = -1f });
            idle.AddEvent(new AnimationEvent { functionName = "PlayRandom", objectReferenceParameter = Clip("hum"), floatParameter = 1f, time = 0.1f });
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle", idle);
            go.AddComponent<Animator>().runtimeAnimatorController = controller;

            // The first event, with chance -1, never sounds. The second, at 0.1 s with chance 1,
            // always does, so "hum" is playing after nine frames.
            Engine.Frames(3);
            Assert.False(source.isPlaying);
            Engine.Frames(6);
            Assert.True(source.isPlaying);
            Assert.Equal("hum", source.clip.name);
        }
    }
}
