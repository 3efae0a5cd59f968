/*
 * Writes Mathf.Lerp(min, max, percentage) into current and succeeds at once.
 */
using UnityEngine;

using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Category("Math")]
public class IntLerp : ActionTask
{

    public BBParameter<float> current;
    public BBParameter<float> max;
    public BBParameter<float> min;
    [BlackboardOnly]
    public BBParameter<float> percentage;

    protected override void OnExecute()
    {
        // Lerp clamps percentage to 0..1: with min 2 and max 10, a percentage of 0.25 gives 4 and
        // 1.5 gives 10.
        current.value = Mathf.Lerp(min.value, max.value, percentage.value);
        EndAction(true);
    }


}
