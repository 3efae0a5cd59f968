/*
 * Sequencer command that moves the subject's Cinema Director cutscene to a given running time,
 * parameter 1 in seconds with a default of 0, and plays it from there.
 */
using UnityEngine;
using CinemaDirector;

namespace PixelCrushers.DialogueSystem.SequencerCommands 
{	

	/// <summary>
	/// Moves the subject's cutscene to the given running time and plays it.
	/// </summary>
	public class SequencerCommandCutsceneFastForward : SequencerCommand
	{
        private Transform subject;
        private float time;


        public void Start()
		{
            subject = GetSubject(0, null);
            time = GetParameterAsFloat(1, 0);

            var cutscene = subject.GetComponent(typeof(Cutscene)) as Cutscene;


            if (cutscene != null) {
                // The cutscene is paused, then seeked, then played, so playback continues from the
                // new time.
                cutscene.Pause();
                cutscene.SetRunningTime(time);
                cutscene.Play();
            }

            Stop();
        }		
					
	}
		
}
