/*
 * Sequencer command that turns a character toward a named direction. Parameter 0 is the direction
 * name and parameter 1 the subject. The kind of EntityAnimation on the subject decides which
 * direction enum the name is parsed against.
 */
using UnityEngine;
using System;
using CrossingSouls.Entity;


namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Establece la direccion hacia la que apunta un personaje.
    /// </summary>
    public class SequencerCommandSetViewDirection : SequencerCommand
    {
        

        public void Start()
        {
            
            Transform tr = GetSubject (GetParameter (1, string.Empty), null);
            
			if (tr != null) {

                var animation = tr.GetComponent(typeof(EntityAnimation)) as EntityAnimation;

                if(animation != null) {
                    
                    // ActorAnimation takes ViewingDirections and NPCAnimation takes
                    // ViewingDirections3_4. Both parse the name case-insensitively, and Enum.Parse
                    // throws ArgumentException on a name that is not in the enum.
                    if(animation is ActorAnimation) {
                        ViewingDirections viewDirection = (ViewingDirections)Enum.Parse (typeof(ViewingDirections), GetParameter (0, "None"), true);
                        (animation as ActorAnimation).SetCharacterViewDirection(viewDirection);
                    }

					// This is a separate check, not an else, so the two tests are applied
					// independently.
					if (animation is NPCAnimation) {
						ViewingDirections3_4 viewDirection = (ViewingDirections3_4)Enum.Parse (typeof(ViewingDirections3_4), GetParameter (0, "None"), true);		
                        (animation as NPCAnimation).SetCharacterViewDirection(viewDirection);
					}

                }
            
            } else {
                // Other EntityAnimation kinds, or none at all, are passed over silently; only a
                // missing subject is logged.
                Debug.Log ("No se encontro el gameObject de nombre " + GetParameter (1));
            }

            Stop();
        }

    }

}
