/*
 * Checks the game's audio and movie wiring on a booted game, mostly through AudioManager.Instance
 * and its mixers. Most tests boot to the main menu first. They then drive the settings, the scene
 * controller or single components, and read mixer parameters, snapshot names, clip names and
 * source states back. Waits go through RunUntil with a time limit, and frame counts assume sixty
 * frames a second, as the movie test's 30 frames reaching about 0.5 s shows. Param reads a mixer
 * held in a named field of the manager through Inspector.
 */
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
        // A parameter of one of the audio manager's mixers (the host's), as the settings set it.
        internal static float Param(string mixerField, string name)
        {
            // GetFloat returns false when the mixer exposes no parameter of that name, so a
            // misnamed field or parameter fails here instead of passing a zero volume on.
            float value;
            Assert.True(((AudioMixer)Inspector.Get(AudioManager.Instance, mixerField)).GetFloat(name, out value));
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
            // The settings run from 0 to 100 and the mixers get 20·log10 of the fraction: 50 gives
            // 20·log10(0.5) ≈ -6.02 dB, and 10 gives 20·log10(0.1) = -20 dB.
            Assert.Equal(-6.02f, Param("_masterBackground", "BackgroundVolume"), 2);
            // Zero has no logarithm, so silence is expected at the -80 dB floor.
            Assert.Equal(-80f, Param("_masterSFX", "SFXVolume"));
            Assert.Equal(-20f, Param("_moviesMixer", "MoviesVolume"), 3);
        }

        [Fact]
        public void EachSceneStartsItsMusicAmbienceAndSnapshots()
        {
            // Boot is started by hand here instead of through BootToMainMenu, so the test sees the
            // menu scene's own audio start.
            Boot.Prepare();
            Boot.Start(); // the main menu's clips are short: no wait for its input
            Assert.True(RunUntil(() => GameManager.IsAwake && GameManager.State == GameManager.States.MainMenu));
            var audio = AudioManager.Instance;
            // The clips are named after the scene with a " music" or " ambience" suffix, so the
            // names show which scene's audio the manager picked; the music gets up to 5 s to
            // arrive.
            Assert.True(RunUntil(() => audio.MusicClip != null && audio.MusicClip.name == Boot.MainMenuScene + " music", 5f));
            Assert.Equal(Boot.MainMenuScene + " ambience", audio.AmbienceClip.name);
            Assert.True(audio.MusicAudioSource.isPlaying);
            Assert.True(audio.AmbienceAudioSource.isPlaying);
            // Both mixers are expected on their default snapshots once the menu is up.
            Assert.Equal(AudioManager.MUSICAMBIENCE_DEFAULT, audio.MusicAmbienceMixer.CurrentSnapshot.name);
            Assert.Equal(AudioManager.SFX_DEFAULT, audio.SFXMixer.CurrentSnapshot.name);
        }

        [Fact]
        public void MoviesPlayOneAfterAnotherWithTheirOwnSubtitlesThenHandBackTheSceneAudio()
        {
            BootToMainMenu();
            // The two movies last 2 s and 1 s. Only the first gets a subtitle asset, keyed by
            // movie name and the current language, with cues "Hello" from 0.5 s to 1.0 s and "Bye"
            // from 1.2 s to 1.99 s.
            var first = new CrossPlatformMovie { movieTexture = new MovieTexture("Intro", 2f) };
            var second = new CrossPlatformMovie { movieTexture = new MovieTexture("Outro", 1f) };
            // Unix line endings, as a file saved on Linux or macOS has them.
            Engine.Assets["Videos/Subtitles/Intro_" + GameManager.SettingsController.Language] =
                new TextAsset("1\n00:00:00,500 --> 00:00:01,000\nHello\n\n2\n00:00:01,200 --> 00:00:01,990\nBye\n");
            var screen = GameManager.Instance.GetComponentInChildren<MovieScreen>(true);
            var player = screen.GetComponent<CrossPlatformMoviePlayer>();
            var text = screen.subtitleText;
            bool done = false;

            // PlayMovies takes the whole list and a callback, and done is expected to flip after
            // the last movie ends.
            GameManager.Instance.GetComponentInChildren<SceneController>().PlayMovies(new[] { first, second }, () => done = true);
            Assert.True(screen.gameObject.activeInHierarchy);
            // While movies play, the music and ambience mixer sits on the mute-all snapshot.
            Assert.Equal(AudioManager.MUSICAMBIENCE_MUTE_ALL, AudioManager.Instance.MusicAmbienceMixer.CurrentSnapshot.name);
            // 30 frames at sixty a second is 0.5 s, which the range 0.4 to 0.6 brackets.
            Engine.Frames(30);
            Assert.InRange(player.GetCurrentTime(), 0.4f, 0.6f); // the movie's time advances once per frame
            // The cues appear in file order, each within a second of the previous check.
            Assert.True(RunUntil(() => text.text == "Hello", 1f));
            Assert.True(RunUntil(() => text.text == "Bye", 1f));
            // The second movie is playing and the first has stopped, so they do not overlap.
            Assert.True(RunUntil(() => second.movieTexture.isPlaying, 1f));
            Assert.False(first.movieTexture.isPlaying);
            // The second movie has no subtitles: none of the first's carry over.
            Assert.False(RunUntil(() => text.text != "" || done, 0.9f));
            // The 0.9 s window above is shorter than the second movie's 1 s, so done must not fire
            // early; it then gets one more second to arrive.
            Assert.True(RunUntil(() => done, 1f));

            Assert.False(screen.gameObject.activeInHierarchy);
            // The snapshots are checked one frame after the screen closes, allowing the mixers to
            // be restored a frame after the callback.
            Engine.Frame();
            Assert.Equal(AudioManager.MUSICAMBIENCE_DEFAULT, AudioManager.Instance.MusicAmbienceMixer.CurrentSnapshot.name);
            Assert.Equal(AudioManager.SFX_DEFAULT, AudioManager.Instance.SFXMixer.CurrentSnapshot.name);
        }

        [Fact]
        public void PlayMovieOnStatePlaysItsMoviesThenLoadsItsLevel()
        {
            BootToMainMenu();
            var menu = Object.FindObjectOfType<MainMenuController>();
            Assert.True(RunUntil(() => menu.allowInteraction, 5f)); // the menu's own load is over
            var go = new GameObject("Ending");
            // The object stays inactive while PlayMovieOnState is configured, so its start
            // handling sees the movies, level and state only once it is activated.
            go.SetActive(false);
            var onState = go.AddComponent<PlayMovieOnState>();
            onState.onState = BaseOnState.States.Start;
            var movie = new CrossPlatformMovie { movieTexture = new MovieTexture("Ending", 0.5f) };
            onState.moviesToPlay = new[] { movie };
            onState.loadLevel = Boot.MainMenuScene;
            onState.withState = GameManager.States.MainMenu;
            go.SetActive(true);
            Engine.Frame();
            // One frame after activation the Ending movie is already playing.
            Assert.True(movie.movieTexture.isPlaying);
            // After the 0.5 s movie, the game is expected to enter Loading for the requested level
            // within 2 s.
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Loading, 2f));
            // The level load is expected to remove the ad-hoc object; Unity's == reports a
            // destroyed object as null.
            Assert.True(RunUntil(() => go == null && GameManager.State == GameManager.States.MainMenu));
        }

        [Fact]
        public void MusicCrossfadesToANewClipAndUnknownSnapshotsChangeNothing()
        {
            BootToMainMenu();
            var audio = AudioManager.Instance;
            var other = new GameObject("Crossfade").AddComponent<AudioSource>();
            // 441000 samples at 44100 Hz make a 10 s clip, much longer than the 0.5 s fade, so it
            // cannot end mid-fade.
            var clip = AudioClip.Create("Chase", 441000, 1, 44100, false);
            audio.Crossfade(audio.MusicAudioSource, other, clip, 0.5f);
            // Ten frames, about 0.17 s, falls inside the fade: the manager's source has dropped
            // below full and the other source has risen above zero.
            Engine.Frames(10);
            Assert.True(audio.MusicAudioSource.volume < 1f && other.volume > 0f);
            // At the end the new clip is handed to the manager's own music source at full volume,
            // and the helper source stops.
            Assert.True(RunUntil(() => audio.MusicClip == clip, 2f));
            Assert.Equal(1f, audio.MusicAudioSource.volume);
            Assert.True(audio.MusicAudioSource.isPlaying);
            Assert.False(other.isPlaying);

            // The snapshot is checked right after StartCoroutine, which runs a coroutine up to its
            // first yield, so the switch is expected before any wait.
            audio.StartCoroutine(audio.SnapshotInMusicAmbience(AudioManager.MUSICAMBIENCE_INTERIORS, 0.5f));
            Assert.Equal(AudioManager.MUSICAMBIENCE_INTERIORS, audio.MusicAmbienceMixer.CurrentSnapshot.name);
            // A snapshot name the SFX mixer lacks leaves it on its default.
            audio.StartCoroutine(audio.SnapshotInSFX("Nowhere", 0.5f));
            Assert.Equal(AudioManager.SFX_DEFAULT, audio.SFXMixer.CurrentSnapshot.name);
        }

        [Fact]
        public void SceneAudioOfAnOpenSceneIsSavedIntoTheData()
        {
            var mixer = new AudioMixer("MusicAmbience");
            var data = ScriptableObject.CreateInstance<SceneAudiosData>();
            var scene = new GameObject("SceneAudio").AddComponent<SceneAudio>();
            scene.music = AudioClip.Create("Town", 4410, 1, 44100, false);
            scene.snapshotBackground = mixer.AddSnapshot(AudioManager.MUSICAMBIENCE_INTERIORS);
            // No SceneAudio is passed in; the one created above in the open scene is what the save
            // is expected to read.
            data.SaveSceneAudiosData("lv02");
            scene.music = AudioClip.Create("Town at night", 4410, 1, 44100, false);
            // Saving the same scene name twice keeps one entry holding the latest values, so the
            // night clip wins.
            data.SaveSceneAudiosData("lv02");

            var info = data.GetSceneAudioInfo("lv02");
            Assert.Equal("Town at night", info.Music.name);
            Assert.Same(scene.snapshotBackground, info.SnapshotBackground);
            // A scene that was never saved gives null, not an empty entry.
            Assert.Null(data.GetSceneAudioInfo("lv03"));
        }

        [Fact]
        public void OneShotClipPlaysOnItsGroupAndIsGoneWhenItEnds()
        {
            var group = new AudioMixer("SFX").AddGroup("Objects");
            // 22050 samples at 44100 Hz is 0.5 s, so the clip ends well within the 1 s wait below.
            AudioManager.PlayOneShotClip(AudioClip.Create("Crash", 22050, 1, 44100, false), 0.5f, group);
            AudioManager.PlayOneShotClip(null, 1f, group); // no clip: nothing
            var shot = GameObject.Find("One Shot Clip").GetComponent<AudioSource>();
            Assert.True(shot.isPlaying);
            Assert.Same(group, shot.outputAudioMixerGroup);
            Assert.Equal(0.5f, shot.volume);
            // Only one AudioSource exists, which shows the null call created none.
            Assert.Single(Object.FindObjectsOfType<AudioSource>());
            // The object, found by its fixed name, is removed once its clip ends.
            Assert.True(RunUntil(() => GameObject.Find("One Shot Clip") == null, 1f));
        }

        [Fact]
        public void APlayerWithoutAMovieIsNotPlayingAndDoesNotThrow()
        {
            var player = new GameObject("Player").AddComponent<CrossPlatformMoviePlayer>();
            // One frame lets the player run its update with no movie assigned; an exception there
            // would fail the test.
            Engine.Frame();
            Assert.False(player.IsMoviePlaying());
        }
    }
}
