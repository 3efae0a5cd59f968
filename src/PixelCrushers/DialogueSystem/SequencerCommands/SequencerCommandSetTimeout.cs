/*
 * Sequencer command that sets the response-menu timeout to parameter 0, in seconds with a default
 * of 0, and then ends at once.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	/// <summary>
	/// Sets the Inputsettings time out to certain time. Call Stop right after.
    /// It was made to work with questions that have more than one answer, so you have to set the time out
    /// for it to wait until all options are evaluated, otherwise it will show the options then quit evaluating.
	/// </summary>
	public class SequencerCommandSetTimeout : SequencerCommand
    {

        public void Start()
		{
            var timeout = GetParameterAsFloat(0, 0.0f);

            // The setting is logged only when the Dialogue System's info logging is on.
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: SetTimeout({1})", new System.Object[] { "Dialogue System", timeout }));

            // Without display or input settings the value is not stored, and the command still
            // ends.
            if (DialogueManager.DisplaySettings != null && DialogueManager.DisplaySettings.inputSettings != null)
            {
                DialogueManager.DisplaySettings.inputSettings.responseTimeout = timeout;
            }

            // Stopping in Start finishes the command in the same frame, so the sequence does not
            // wait on it.
            Stop();
        }

    }

}
