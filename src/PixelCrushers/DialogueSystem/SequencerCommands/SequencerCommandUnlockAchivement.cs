/*
 * Sequencer command that unlocks the achievement named by parameter 0 as an AchivementEnum member.
 */
using UnityEngine;
using CrossingSouls.Core;


namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Desbloquea un logro.
    /// </summary>
    public class SequencerCommandUnlockAchivement : SequencerCommand
    {
        /// <summary>
        /// Otorga logros.
        /// </summary>
        public void Start()
        {

            // The name is matched case-sensitively. An empty or unknown name makes Enum.Parse
            // throw ArgumentException, which is rethrown as a UnityException.
            try
            {

                GameManager.AchivementController.UnlockAchivement((AchivementEnum)System.Enum.Parse(typeof(AchivementEnum), GetParameter(0, string.Empty)));
            }
            catch (System.ArgumentException)
            {
                throw new UnityException("El ID del logro no es correcto");
            }
            Stop();
        }
    }
}
