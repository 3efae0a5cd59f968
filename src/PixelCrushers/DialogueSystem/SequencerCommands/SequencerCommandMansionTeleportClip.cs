/*
 * Sequencer command that plays a fixed elevator sound once. The clip is loaded in Awake, and Start
 * plays it through the first mixer group whose name matches "Objects".
 */
using UnityEngine;
using CrossingSouls;
using CrossingSouls.Audio;


namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Plays the sound of the mansion elevator.
    /// </summary>
    public class SequencerCommandMansionTeleportClip : SequencerCommand
    {
        // Load the sound of the elevator
        private AudioClip _clip;

        #region Monobehaviour Methods

        private void Awake () {
            _clip = (AudioClip)Resources.Load ("Sound/(mansion)elevator_mechanism_002_wide_EDIT", typeof(AudioClip));
            
        }//Awake

        #endregion


        public void Start()
        {			
            // Awake runs before Start, so the clip is already loaded here; volume is full.
            AudioManager.PlayOneShotClipDontDestroy (_clip, 1.0f, AudioManager.Instance.SFXMixer.FindMatchingGroups ("Objects")[0], 0.0f);
            Stop();
        }

    }

}
