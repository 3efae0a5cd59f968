/*
 * Moves the AudioManager's music and ambience mixer to its "Mute All" snapshot over the action's
 * duration. End is empty, so the mute lasts after the action ends. The revert entry calls
 * TransitionTo on the scene's SceneAudio background snapshot with the same duration, so undoing it
 * fades the audio back over that time.
 */
using UnityEngine;
using CinemaDirector.Helpers;
using CrossingSouls.Audio;
using UnityEngine.Audio;

namespace CinemaDirector
{
    [CutsceneItemAttribute("CrossingSouls/Audio", "Mute Background Audio", CutsceneItemGenre.GlobalItem)]
    public class MuteBackgroundAudio : CinemaGlobalAction, IRevertable
    {
		[SerializeField]
		private RevertMode editorRevertMode;
		[SerializeField]
		private RevertMode runtimeRevertMode;

        public override void Trigger()
        {
            // The snapshot is found by name, so the mixer needs a snapshot named exactly "Mute
            // All".
            AudioManager.Instance.MusicAmbienceMixer.FindSnapshot("Mute All").TransitionTo(duration);
        }

        public override void End()
        {

        }

        public RevertInfo[] CacheState()
        {
            // Needs a SceneAudio in the scene when the state is cached; the background snapshot is
            // read at that moment.
            AudioMixerSnapshot snapshotBackground = Object.FindObjectOfType<SceneAudio>().snapshotBackground;
            return new RevertInfo[]
            {
            new RevertInfo(this, snapshotBackground, "TransitionTo", duration)
            };
        }
        public RevertMode EditorRevertMode
        {
            get
            {
                return editorRevertMode;
            }
            set
            {
                editorRevertMode = value;
            }
        }

        public RevertMode RuntimeRevertMode
        {
            get
            {
                return runtimeRevertMode;
            }
            set
            {
                runtimeRevertMode = value;
            }
        }
    }
}
