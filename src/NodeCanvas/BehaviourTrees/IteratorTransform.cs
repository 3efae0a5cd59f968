/*
 * Runs the decorated child once for each child of a Transform, writing the current child into a
 * blackboard variable before each run. The position is kept in currentIndex between ticks, so a
 * child returning Running resumes on the same Transform child next tick. The termination condition
 * can stop early on the first success or failure. Otherwise the child's status is reset between
 * items, and the last item's status, or the status at maxIteration, becomes the result.
 */
namespace NodeCanvas.BehaviourTrees
{

    using UnityEngine;
    using System.Collections.Generic;

    using ParadoxNotion.Design;
    using NodeCanvas.Framework;
    using NodeCanvas.Framework.Internal;

    [Name("Iterate Transform")]
    [Description("Iterate over the children of a Transform")]
    [Category("Decorators")]
    [Icon("List", false)]
    public class IteratorTransform : BTDecorator
    {

        public TerminationConditions terminationCondition = TerminationConditions.None;

        [BlackboardOnly, RequiredField]
        public BBParameter<Transform> target;
        [BlackboardOnly]
        public BBParameter<int> maxIteration = -1;
        [BlackboardOnly]
        public BBObjectParameter current;
        public bool resetIndex = true;

        /// <summary>
        /// Resolves the target on each access, so a changed blackboard value is picked up.
        /// </summary>
        private Transform list
        {
            get { return target == null ? null : target.value; }
        }

        /// <summary>
        /// Persists across ticks; cleared only in OnReset, and only when resetIndex is true.
        /// </summary>
        private int currentIndex = 0;

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {

            if (decoratedConnection == null)
                return Status.Resting;


            // A Transform with no children fails at once.
            if (list == null || list.childCount == 0)
                return Status.Failure;

            for (int i = currentIndex; i < list.childCount; i++)
            {

                
                current.value = list.GetChild(i);

                status = decoratedConnection.Execute(agent, blackboard);
                
                if (status == Status.Success && terminationCondition == TerminationConditions.FirstSuccess)
                    return Status.Success;

                if (status == Status.Failure && terminationCondition == TerminationConditions.FirstFailure)
                    return Status.Failure;

                if (status == Status.Running)
                {
                    currentIndex = i;
                    return Status.Running;
                }

                //if the interationWasLast or MaxIteration then dont reset these, else reset status
                if (currentIndex == list.childCount - 1 || currentIndex == maxIteration.value - 1)
                    return status;

                else {
                    decoratedConnection.Reset();
                    currentIndex++;
                }

            }

            // Reached when currentIndex is already at or past childCount on entry, which can
            // happen when resetIndex is false.
            return Status.Running;

        }

        protected override void OnReset()
        {
            // With resetIndex false, a later execution continues from the stored position instead
            // of the first child.
            if (resetIndex)
                currentIndex = 0;
        }

        public enum TerminationConditions
        {
            None,
            FirstSuccess,
            FirstFailure
        }
    }
}
