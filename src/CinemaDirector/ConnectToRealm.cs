/*
 * Switches the game's active realm when the event fires during real play. Before that, it records
 * the current realm so the cutscene can restore it, except during preview or scrubbing, when no
 * state is cached.
 */
using CinemaDirector.Helpers;
using UnityEngine;

namespace CinemaDirector
{
	[CutsceneItem("CrossingSouls/Realms", "Connect To Realm", CutsceneItemGenre.GlobalItem)]
	public class ConnectToRealm : CinemaGlobalEvent, IRevertable
	{
		public Realms connectTo;
        #region Revert info

        [Space(20)]
        public RevertMode editorRevertMode;

        public RevertMode runtimeRevertMode;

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

        #endregion

		public override void Trigger()
		{
			// Editor preview and scrubbing never change the realm, because both the cutscene state
			// and Application.isPlaying must show live play.
			if (Cutscene.State != Cutscene.CutsceneState.Playing || !Application.isPlaying)
			{
				return;
			}

			// Assigning only when the realm differs avoids a redundant set when the realm is
			// already connected.
			if (GameManager.RealmManager.ActiveRealm != connectTo)
			{
				// change realm!
				GameManager.RealmManager.ActiveRealm = connectTo;
			}
		}

		public RevertInfo[] CacheState()
		{
            // No revert data is kept in preview or scrub states, because Trigger never changes the
            // realm there.
            if ((this.Cutscene.State == CinemaDirector.Cutscene.CutsceneState.PreviewPlaying) ||
                (this.Cutscene.State == CinemaDirector.Cutscene.CutsceneState.Scrubbing))
            {
				return new RevertInfo[0];
            }

            return new RevertInfo[]
            {
                new RevertInfo(this, GameManager.RealmManager, "ActiveRealm", GameManager.RealmManager.ActiveRealm),
            };
        }
	}
}
