/*
 * Runs CinemaDirector audio items against the audio manager made by CutsceneBuild's Audio helper.
 * The items cover clip changes with revert or finalize, music and ambience crossfades, muting the
 * background mixer, and one-shot, looping and gramophone sounds. Frames step at sixty a second, so
 * a 1 s cutscene is over within about 70 frames. Each test then reads clips, volumes and snapshots
 * off the manager and the items' own sources.
 */
using CinemaDirector;
using CinemaDirector.Helpers;
using CrossingSouls.Audio;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class AudioItemTests : EngineTest
    {
        [Fact]
        public void ChangeClipItemsSwitchTheClipsAndTheCutsceneRevertsThemUnlessFinalized()
        {
            var audio = Audio();
            var town = Clip("town");
            var wind = Clip("wind");
            // These are the clips a reverting cutscene must restore.
            audio.ChangeMusicClip(town);
            audio.ChangeAmbientClip(wind);

            var cutscene = ChangeClips(RevertMode.Revert);
            cutscene.Play();
            // 30 frames, about 0.5 s, is past both items' 0.2 s fire time.
            Engine.Frames(30);

            Assert.Equal("chase", audio.MusicClip.name);
            Assert.Equal("rain", audio.AmbienceClip.name);
            Assert.True(audio.MusicAudioSource.isPlaying);
            Assert.True(audio.AmbienceAudioSource.isPlaying);

            // Another 40 frames reach about 1.17 s, past the 1 s end, where Revert puts back the
            // exact town and wind objects and the music keeps playing.
            Engine.Frames(40);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            Assert.Same(town, audio.MusicClip);
            Assert.Same(wind, audio.AmbienceClip);
            Assert.True(audio.MusicAudioSource.isPlaying);

            // finalized: the new clips stay
            cutscene = ChangeClips(RevertMode.Finalize);
            // This second run starts from the town and wind clips the first run restored.
            cutscene.Play();
            Engine.Frames(70);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            Assert.Equal("chase", audio.MusicClip.name);
            Assert.Equal("rain", audio.AmbienceClip.name);
        }

        /// <summary>
        /// Builds a 1 s cutscene whose two global items fire at 0.2 s and switch the music to chase
        /// and the ambience to rain, both with the given revert mode. The cutscene is returned
        /// active but not yet playing.
        /// </summary>
        static Cutscene ChangeClips(RevertMode mode)
        {
            var cutscene = NewCutscene("Cutscene", 1f);
            var music = Global<ChangeMusicClip>(cutscene, 0.2f);
            music.newAudio = Clip("chase");
            music.RuntimeRevertMode = mode;
            var ambience = Global<ChangeAmbienceClip>(cutscene, 0.2f);
            ambience.newAudio = Clip("rain");
            ambience.RuntimeRevertMode = mode;
            cutscene.gameObject.SetActive(true);
            return cutscene;
        }

        [Fact]
        public void CrossfadeItemsFadeTheirClipInOverTheSpanThenHandItToTheManager()
        {
            var audio = Audio();
            audio.ChangeMusicClip(Clip("town"));
            audio.ChangeAmbientClip(Clip("wind"));
            var cutscene = NewCutscene("Cutscene", 2f);
            // Both crossfades run from 0 s to 1 s.
            var music = Global<MusicCrossfade>(cutscene, 0f, 1f);
            music.newClip = Clip("chase");
            var ambience = Global<AmbientCrossfade>(cutscene, 0f, 1f);
            ambience.newClip = Clip("rain");
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            // At about 0.52 s, each item's own source has risen to about half and the manager's
            // matching source has fallen to about half.
            Engine.Frames(31);
            Assert.InRange(music.GetComponent<AudioSource>().volume, 0.4f, 0.6f);
            Assert.InRange(audio.MusicAudioSource.volume, 0.4f, 0.6f);
            Assert.InRange(ambience.GetComponent<AudioSource>().volume, 0.4f, 0.6f);
            Assert.InRange(audio.AmbienceAudioSource.volume, 0.4f, 0.6f);

            // 73 frames in all, about 1.22 s, is past the 1 s span. The manager now holds the new
            // clips at full volume, and the item's source has stopped.
            Engine.Frames(42);
            Assert.Equal("chase", audio.MusicClip.name);
            Assert.Equal("rain", audio.AmbienceClip.name);
            Assert.Equal(1f, audio.MusicAudioSource.volume);
            Assert.True(audio.AmbienceAudioSource.isPlaying);
            Assert.False(music.GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void MuteBackgroundAudioMutesTheMusicMixerAndTheSceneSnapshotComesBackOnFinish()
        {
            var audio = Audio();
            var mixer = audio.MusicAmbienceMixer;
            var interiors = mixer.AddSnapshot("Interiors");
            // Interiors is made current with no transition time, so it is the scene's state before
            // the cutscene.
            interiors.TransitionTo(0f);
            var sceneGo = new GameObject("SceneAudio");
            // The SceneAudio is configured while inactive so its snapshot is already set when it
            // enables.
            sceneGo.SetActive(false);
            sceneGo.AddComponent<SceneAudio>().snapshotBackground = interiors;
            sceneGo.SetActive(true);

            var cutscene = NewCutscene("Cutscene", 1f);
            // The mute spans 0.1 s to 0.6 s.
            Global<MuteBackgroundAudio>(cutscene, 0.1f, 0.5f);
            cutscene.gameObject.SetActive(true);
            cutscene.Play();
            Engine.Frames(20);
            Assert.Equal(AudioManager.MUSICAMBIENCE_MUTE_ALL, mixer.CurrentSnapshot.name);

            Engine.Frames(50);
            Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
            // On finish, the mixer goes back to the scene's interiors snapshot, compared by
            // reference, not to the default one.
            Assert.Same(interiors, mixer.CurrentSnapshot);
        }
    
        [Fact]
        public void OneShotLoopAndGramophoneItemsPlayFadeAndSilence()
        {
            Audio();
            var gramophone = new GameObject("Gramophone", typeof(AudioSource));
            // The clip and unique ID go in before activation; two frames later the gramophone is
            // playing.
            gramophone.SetActive(false);
            var shake = gramophone.AddComponent<ShakeAndMusic>();
            shake.gramofonoClip = Clip("waltz");
            Set(shake, "_uniqueID", "gramophone");
            gramophone.SetActive(true);
            Engine.Frames(2);
            Assert.True(gramophone.GetComponent<AudioSource>().isPlaying);

            var cutscene = NewCutscene("Cutscene", 2f);
            var shot = Global<PlayClip>(cutscene, 0.1f);
            shot.Clip = Clip("door", 0.5f);
            // The loop spans 0.1 s to 1.1 s.
            var loop = Global<PlayClipLoop>(cutscene, 0.1f, 1f);
            loop.clip = Clip("rain");
            Global<DisableGramophone>(cutscene, 0.1f);
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(10);
            var oneShot = GameObject.Find("One Shot Clip");
            Assert.Equal("door", oneShot.GetComponent<AudioSource>().clip.name);
            Assert.True(oneShot.GetComponent<AudioSource>().isPlaying);
            // DisableGramophone is expected to remove the gramophone object, which Unity's ==
            // reports as null.
            Assert.True(gramophone == null);
            var source = loop.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            // About 0.17 s is 0.07 s into the fade, so roughly 0.07 / 0.25 ≈ 0.28 of full volume,
            // inside the range.
            Assert.InRange(source.volume, 0.1f, 0.6f); // fading in over 0.25 s

            Engine.Frames(30); // 0.65 s: full volume; the one-shot ended with its clip
            Assert.Equal(1f, source.volume, 2);
            Assert.True(GameObject.Find("One Shot Clip") == null);
            Engine.Frames(21); // 1 s: fading out
            Assert.InRange(source.volume, 0.1f, 0.9f);
            Engine.Frames(10); // ended
            // 71 frames in all, about 1.18 s, is past the loop's 1.1 s end.
            Assert.False(source.isPlaying);
        }
    }
}
