/*
 * Passes when layer 0's current Animator state has the given name and its normalized time has
 * reached the threshold; on a looping state the normalized time keeps growing past 1.
 */
using UnityEngine;

namespace NodeCanvas.Tasks.Conditions {

    using ParadoxNotion.Design;
    using Framework;

    [Category("✫ Crossing Souls")]

    public class CheckMecanimStateName : ConditionTask<Animator> {

        public BBParameter<string> stateName;
        public BBParameter<float> normalizedTime;

        protected override bool OnCheck() {            
            return  agent.GetCurrentAnimatorStateInfo(0).IsName(stateName.value) && agent.GetCurrentAnimatorStateInfo(0).normalizedTime >= normalizedTime.value ;
        }
    }
}
