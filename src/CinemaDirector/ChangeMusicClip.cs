/*
 * Replaces the AudioManager's music clip with newAudio, but only while the cutscene is playing or
 * waiting to start. CacheState applies the same check and records the current music clip in a
 * revert entry that calls "ChangeMusicClip" with that clip, 0 and 1f. If the check fails, or no
 * music clip is set, it returns an empty array and nothing is reverted.
 */
using UnityEngine;
using CrossingSouls.Audio;
using CinemaDirector.Helpers;

namespace CinemaDirector {

	[CutsceneItem ("CrossingSouls/Audio", "Change Background Audio", CutsceneItemGenre.GlobalItem)]
	public class ChangeMusicClip : CinemaGlobalEvent, IRevertable {

		public AudioClip newAudio;

		[SerializeField]
		private RevertMode editorRevertMode;
		[SerializeField]
		private RevertMode runtimeRevertMode;
		
		/// <summary>
		/// Written only in CacheState and read only there.
		/// </summary>
		private AudioClip cache;
		

		public override void Trigger() {
			// In any other cutscene state the event does nothing.
			if (Cutscene.State != Cutscene.CutsceneState.Playing && Cutscene.State != Cutscene.CutsceneState.WaitingToStart) {
				return;
			}
			AudioManager.Instance.ChangeMusicClip(newAudio);
		}

		#region IRevertable Implementation
		
		public RevertInfo[] CacheState() {
			if (Cutscene.State != Cutscene.CutsceneState.Playing && Cutscene.State != Cutscene.CutsceneState.WaitingToStart) {
				return new RevertInfo[0];
			}

			cache = AudioManager.Instance.MusicClip;
			
			// A null current clip yields no revert entry, so a revert never tries to restore a
			// missing clip.
			if (cache != null)
            {
	            return new RevertInfo[] {
		            new RevertInfo(this, AudioManager.Instance, "ChangeMusicClip", new object[] { cache, 0, 1f }) };
            }
            else
            {
	            return new RevertInfo[0];
            }
		}
		
		public RevertMode EditorRevertMode {
			get { return editorRevertMode; }
			set { editorRevertMode = value; }
		}

		public RevertMode RuntimeRevertMode {
			get { return runtimeRevertMode; }
			set { runtimeRevertMode = value; }
		}
		
		#endregion
	}
}
