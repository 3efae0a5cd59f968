/*
 * Copies one float blackboard parameter into another, then ends as a NodeCanvas action.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Category("✫ Crossing Souls")]
public class SaveValueInBlackboard : ActionTask {

    public BBParameter<float> value;
    public BBParameter<float> saveAs;

    protected override void OnExecute() {

        saveAs.value = value.value;
        // Ends in the same call as the copy.
        EndAction();

    }
}
