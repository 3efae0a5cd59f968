using System.Reflection;
using CrossingSouls;
using CrossingSouls.Audio;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.AudioJobs
{
    /// <summary>Audio and movies on the booted game: volumes, each scene's audio, movies with subtitles.</summary>
    public class AudioTests : EngineTest
    {
        static float Param(string mixerField, string name)
        {
            var mixer = (AudioMixer)typeof(AudioManager).GetField(mixerField, BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(AudioManager.Instance);
            float value;
            Assert.True(mixer.GetFloat(name, out value));
            return value;
        }

        [Fact]
        public void VolumesSetInSettingsReachTheMixersInDecibels()
        {
            BootToMainMenu();
            var settings = GameManager.SettingsController;
            settings.MusicVolume = 50;
            settings.SfxVolume = 0;
            settings.CutsceneVolume = 10;
            Assert.Equal(-6.02f, Param("_masterBackground", "BackgroundVolume"), 2);
            Assert.Equal(-80f, Param("_masterSFX", "SFXVolume"));
            Assert.Equal(-20f, Param("_moviesMixer", "MoviesVolume"), 3);
        }

        [Fact]
        public void EachSceneStartsItsMusicAmbienceAndSnapshots()
        {
            BootToMainMenu();
            var audio = AudioManager.Instance;
            Assert.True(RunUntil(() => audio.MusicClip != null && audio.MusicClip.name == Boot.MainMenuScene + " music", 5f));
            Assert.Equal(Boot.MainMenuScene + " ambience", audio.AmbienceClip.name);
            Assert.True(audio.MusicAudioSource.isPlaying);
            Assert.True(audio.AmbienceAudioSource.isPlaying);
            Assert.Equal(AudioManager.MUSICAMBIENCE_DEFAULT, audio.MusicAmbienceMixer.CurrentSnapshot.name);
            Assert.Equal(AudioManager.SFX_DEFAULT, audio.SFXMixer.CurrentSnapshot.name);
        }

        [Fact]
        public void MoviesPlayOneAfterAnotherWithTheirOwnSubtitlesThenHandBackTheSceneAudio()
        {
            BootToMainMenu();
            var first = new CrossPlatformMovie { movieTexture = new MovieTexture("Intro", 2f) };
            var second = new CrossPlatformMovie { movieTexture = new MovieTexture("Outro", 1f) };
            // Unix line endings, as a file saved on Linux or macOS has them.
            Engine.Assets["Videos/Subtitles/Intro_" + GameManager.SettingsController.Language] =
                new TextAsset("1\n00:00:00,500 --> 00:00:01,000\nHello\n\n2\n00:00:01,200 --> 00:00:01,990\nBye\n");
            var screen = GameManager.Instance.GetComponentInChildren<MovieScreen>(true);
            var player = screen.GetComponent<CrossPlatformMoviePlayer>();
            var text = screen.subtitleText;
            bool done = false;

            GameManager.Instance.GetComponentInChildren<SceneController>().PlayMovies(new[] { first, second }, () => done = true);
            Assert.True(screen.gameObject.activeInHierarchy);
            Assert.Equal(AudioManager.MUSICAMBIENCE_MUTE_ALL, AudioManager.Instance.MusicAmbienceMixer.CurrentSnapshot.name);
            Engine.Frames(30);
            Assert.InRange(player.GetCurrentTime(), 0.4f, 0.6f); // the movie's time advances once per frame
            Assert.True(RunUntil(() => text.text == "Hello", 1f));
            Assert.True(RunUntil(() => text.text == "Bye", 1f));
            Assert.True(RunUntil(() => second.movieTexture.isPlaying, 1f));
            Assert.False(first.movieTexture.isPlaying);
            // The second movie has no subtitles: none of the first's carry over.
            Assert.False(RunUntil(() => text.text != "" || done, 0.9f));
            Assert.True(RunUntil(() => done, 1f));

            Assert.False(screen.gameObject.activeInHierarchy);
            Engine.Frame();
            Assert.Equal(AudioManager.MUSICAMBIENCE_DEFAULT, AudioManager.Instance.MusicAmbienceMixer.CurrentSnapshot.name);
            Assert.Equal(AudioManager.SFX_DEFAULT, AudioManager.Instance.SFXMixer.CurrentSnapshot.name);
        }

        [Fact]
        public void APlayerWithoutAMovieIsNotPlayingAndDoesNotThrow()
        {
            var player = new GameObject("Player").AddComponent<CrossPlatformMoviePlayer>();
            Engine.Frame();
            Assert.False(player.IsMoviePlaying());
        }
    }
}
