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
        static AudioClip Clip(string name) { return AudioClip.Create(name, 4410, 1, 44100, false); }

        static AnimationEvent Event(float weight, int side = 0)
        {
            return new AnimationEvent { intParameter = side, animatorClipInfo = new AnimatorClipInfo(null, weight) };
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
            container.generalAudio.footsteps.Add(new Footstep { tiletype = CrossingSouls.TileDev.TileSubtype.Wood,
                leftFeet = new[] { Clip("left") }, rightFeet = new[] { Clip("right") } });
            container.generalAudio.waterSplash = Clip("splash");
            container.climbingEnd = Clip("climb end");
            Inspector.Set(audio, "characterAudioContainer", container);
            Inspector.Set(audio, "footAudioSource", foot);
            Inspector.Set(audio, "actorAudioSource", foot);
            go.transform.position = Cell(1, 1);
            go.SetActive(true);

            audio.PlayWalkingStepAudioClip(Event(0.2f)); // its animator layer is off
            Assert.False(foot.isPlaying);
            audio.PlayWalkingStepAudioClip(Event(1f, 1));
            Assert.True(foot.isPlaying);
            foot.Stop();
            audio.PlaySplashAudioClip(Event(1f)); // no splash on a floor
            Assert.False(foot.isPlaying);
            audio.PlayEndClimbingAudioClip(Event(1f)); // Chris's own sounds
            Assert.True(foot.isPlaying);
            foot.Stop();

            go.transform.position = Cell(3, 3);
            audio.PlayWalkingStepAudioClip(Event(1f)); // no steps in water
            Assert.False(foot.isPlaying);
            audio.PlaySplashAudioClip(Event(1f));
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

            go.SendMessage("PlayRandom", new AnimationEvent { objectReferenceParameter = Clip("never"), floatParameter = -1f });
            Assert.False(source.isPlaying);
            go.SendMessage("PlayRandom", new AnimationEvent { objectReferenceParameter = Clip("hum"), floatParameter = 1f });
            Assert.True(source.isPlaying);
            Assert.Equal("hum", source.clip.name);
        }
    }
}
