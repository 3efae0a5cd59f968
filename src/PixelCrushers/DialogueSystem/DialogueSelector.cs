/*
 * Switches the Dialogue System's active dialogue window among four UI objects assigned in the
 * inspector, picked by an enum value.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace PixelCrushers.DialogueSystem {
    public class DialogueSelector : MonoBehaviour {
        
        public GameObject bubble;
        public GameObject cutscene;
        public GameObject tutorial;
        public GameObject charlie;

        #region Enums
            
        public enum DialogueUIType {Bubble, Cutscene, Tutorial, Charlie};

        #endregion

        #region Public Methods

        /// <summary>
        /// Each case passes the matching field to DialogueManager.UseDialogueUI; a value outside
        /// the four cases leaves the current UI in place.
        /// </summary>
        public void Select (DialogueUIType type) {
            switch(type) {
                case DialogueUIType.Bubble:
                    DialogueManager.UseDialogueUI (bubble);
                break;
                case DialogueUIType.Cutscene:
                    DialogueManager.UseDialogueUI (cutscene);
                break;
                case DialogueUIType.Tutorial:
                    DialogueManager.UseDialogueUI (tutorial);
                break;
                case DialogueUIType.Charlie:
                    DialogueManager.UseDialogueUI (charlie);
                break;
            }
        }//Select
        #endregion

    }
}
