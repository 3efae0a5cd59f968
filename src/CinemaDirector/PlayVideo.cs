/*
 * Pauses the running cutscene, has the scene controller play the listed movies, and resumes the
 * cutscene from the completion callback.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Events;

using CinemaDirector.Helpers;


namespace CinemaDirector
{
    [CutsceneItem("CrossingSouls/Video", "Play Video", CutsceneItemGenre.GlobalItem)]
    public class PlayVideo : CinemaGlobalEvent
    {
        public CrossPlatformMovie[] videoName;

        public override void Trigger()
        {
            if (Cutscene.State != Cutscene.CutsceneState.Playing)
            {
                return;
            }

            // Pausing first keeps the timeline from advancing while the movies play; the cutscene
            // resumes only when the callback runs.
            Cutscene.Pause();


            GameManager.SceneController.PlayMovies(videoName, new UnityAction(() => {
                Cutscene.Play();
            }));

        }
    }
}
