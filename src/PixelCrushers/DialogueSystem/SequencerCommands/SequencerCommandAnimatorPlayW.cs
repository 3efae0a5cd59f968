/*
 * Sequencer command that plays a named Animator state on a subject's child Animator and makes that
 * state's layer the only one with weight. Parameter 0 is the state name, parameter 1 the subject
 * and parameter 2 the layer index, which defaults to 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PixelCrushers.DialogueSystem.SequencerCommands {
    public class SequencerCommandAnimatorPlayW : SequencerCommand {

        public void Start () {

            var animationName   = GetParameter (0);
            var actor           = GetSubject (GetParameter (1, string.Empty), null);
            int layerIndex		= GetParameterAsInt (2, 0);

            if ( actor != null ) {

                // The first Animator found on the subject or its children is used; if there is
                // none, nothing happens and nothing is logged.
                var animator = actor.GetComponentInChildren(typeof(Animator)) as Animator;


                if(animator != null) {

                    if(animator.HasState(layerIndex, Animator.StringToHash(animationName))) {
                        
                        animator.Play(animationName, layerIndex, float.NegativeInfinity);

                        // The chosen layer gets weight 1 and every other layer gets 0. With 4
                        // layers and layerIndex 2 the weights are 0,0,1,0.
                        for(int i = 0; i < animator.layerCount; ++i) {
                            animator.SetLayerWeight(i, (i == layerIndex) ? 1 : 0);
                        }
                        
                    } else {
                        // A missing state is logged with the active scene's name, which helps find
                        // the object with the wrong name.
                        Debug.LogErrorFormat("SequencerCommandAnimatorPlayW: No se encontro la animacion \"{0}\" en el gameObject \"{1}\" de la escena {2}", animationName, actor.name, SceneManager.GetActiveScene().name);
                    }

                }

            } else {
                Debug.Log ("No se encontro el gameObject de nombre " + GetParameter (1));
            }

            Stop ();

        }
    }
}
