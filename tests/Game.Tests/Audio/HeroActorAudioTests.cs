/*
 * Drives the animation-event sound handlers of CharlieActorAudio and BigJoeActorAudio through one
 * generic helper, Plays. For each event it builds an actor with separate foot and combat sources
 * and a container holding only the named clip. It then checks that the clip lands on the expected
 * source alone.
 */
using CrossingSouls.Entity;
using CrossingSouls.Entity.Core;
using UnityEngine;
using Xunit;

namespace Tests.AudioJobs
{
    /// <summary>Charlie's and Big Joe's own actor sounds, from their animation events.</summary>
    public class HeroActorAudioTests : EngineTest
    {
        // Each clip's event plays its own clip of the container (the only one set) on its own source.
        static void Plays<TAudio, TClips>(string evnt, string clip, bool onFoot, bool weighed = false)
            where TAudio : ActorAudio where TClips : CharacterAudioContainer
        {
            var go = new GameObject("Actor");
            // The actor stays inactive while its fields and clips are set, so its enabling code
            // sees them in place.
            go.SetActive(false);
            var foot = new GameObject("Foot").AddComponent<AudioSource>();
            var combat = new GameObject("Combat").AddComponent<AudioSource>();
            var audio = go.AddComponent<TAudio>();
            var clips = ScriptableObject.CreateInstance<TClips>();
            // The clip field is looked up by name through reflection, so a renamed container field
            // makes GetField return null and the call throws.
            typeof(TClips).GetField(clip).SetValue(clips, AudioClip.Create(clip, 4410, 1, 44100, false));
            Inspector.Set(audio, "characterAudioContainer", clips);
            Inspector.Set(audio, "footAudioSource", foot);
            Inspector.Set(audio, "combatAudioSource", combat);
            ActorAudioTests.Clips(go, new AnimationEvent { functionName = evnt });
            go.SetActive(true);

            if (weighed)
            {
                // A direct call with clip info weighted 0.2 must leave both sources silent.
                go.SendMessage(evnt, new AnimationEvent { animatorClipInfo = new AnimatorClipInfo(null, 0.2f) });
                Assert.False(foot.isPlaying || combat.isPlaying); // its animator layer is off
            }
            ActorAudioTests.Play(go, evnt + "0");
            // The event name is the assertion message, so a failure shows which of the five calls
            // broke.
            Assert.True((onFoot ? foot : combat).isPlaying, evnt);
            Assert.False((onFoot ? combat : foot).isPlaying, evnt);
        }

        [Fact]
        public void Charlies_whip_and_dash_and_Big_Joes_block_play_their_own_clips()
        {
            Plays<CharlieActorAudio, CharlieAudioContainer>("PlayWhipAimingAudioClip", "whipAniming", true, true);
            Plays<CharlieActorAudio, CharlieAudioContainer>("PlayWhipReleaseAudioClip", "whipRelease", true, true);
            Plays<CharlieActorAudio, CharlieAudioContainer>("PlayDashAudioClip", "dash", true, true);
            Plays<BigJoeActorAudio, BigJoeAudioContainer>("PlayBlockingLoadingAudioClip", "blockingLoading", false);
            Plays<BigJoeActorAudio, BigJoeAudioContainer>("PlayBlockingExplosionAudioClip", "blockingExplosion", false);
        }
    }
}
