/*
 * Sequencer command that loads a level through SceneController with fade-in and fade-out times.
 * Parameters are level, state, origin, fade in and fade out, and both fades default to 0.25 s. A
 * non-empty origin loads by ID; otherwise the level loads with a States value.
 */
using UnityEngine;
using static GameManager;


namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Teleport
    /// </summary>
    public class SequencerCommandTeleport : SequencerCommand
    {
        private string level;
        private string origin;
        private string state;
        private float fadeIn;
        private float fadeOut;
        private States _state;


        /// <summary>
        /// Teleport 
        /// </summary>
        public void Start()
        {
            level = GetParameter(0, string.Empty);
            state = GetParameter(1, string.Empty);

            if (!string.IsNullOrEmpty(state))
            {
                // The state name is parsed case-insensitively. When it is blank, _state keeps its
                // default enum value.
                _state = (States)System.Enum.Parse(typeof(States), state, true);
            } 
            

            origin = GetParameter(2, string.Empty);

            fadeIn = GetParameterAsFloat(3, 0.25f);
            fadeOut = GetParameterAsFloat(4, 0.25f);


            // An origin takes the ID path, which ignores the state. Level plus origin loads by ID;
            // level plus state loads by state.
            if (!string.IsNullOrEmpty(origin))
            {
                GameManager.SceneController.LoadLevelByID(origin, level, false, fadeIn, fadeOut, null, string.Empty);
            }
            else
            {
                GameManager.SceneController.LoadLevel(level, false, _state, fadeIn, fadeOut, null, string.Empty);
            }
        }
    }
}
