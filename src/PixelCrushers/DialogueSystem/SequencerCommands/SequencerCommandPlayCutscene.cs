/*
 * Sequencer command that starts the subject's cutscene (parameter 0) indirectly. It calls Play on
 * the CutsceneTrigger2D that sits on the same object as the Cinema Director Cutscene.
 */
using UnityEngine;
using CinemaDirector;


namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Plays the cutscene of the subject through its 2D trigger.
    /// </summary>
    public class SequencerCommandPlayCutscene : SequencerCommand
    {	
        
        // La cutscene que vamos a ejecutar
        private Transform cutscene;

        public void Start()
        {              

            cutscene = GetSubject (0, null);

            var cs = cutscene.GetComponent(typeof(Cutscene)) as Cutscene;
            
            // Without a Cutscene an error is logged; with a Cutscene but no trigger, nothing plays
            // and nothing is logged.
            if(cs != null) {
                
                var csTrigger = cs.GetComponent<CutsceneTrigger2D>();

                if(csTrigger != null) {
                    csTrigger.Play();
                }
                
            } else {
                Debug.LogError("No se encontro ninguna cutscene en SequencerCommandPlayCutscene");
            }

            Stop();
        }

    }

}
