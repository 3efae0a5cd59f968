/*
 * Moves the agent's Rigidbody2D with a DOTween tween toward a point, or by an offset when relative
 * is set. When waitActionFinish is set, the action ends from the tween's completion callback;
 * otherwise it ends as soon as the tween starts. Stopping kills the tween only in the waiting
 * mode.
 */
namespace NodeCanvas.Tasks.Actions{

	using Framework;
	using UnityEngine;
	using ParadoxNotion.Design;
	using DG.Tweening;

    [Category("Tween")]
    [Icon("DOTTween", true)]
	public class TweenRigidbodyPosition : ActionTask<Rigidbody2D> {

        public BBParameter<Vector2> vector;
        public BBParameter<float> delay = 0f;
        public BBParameter<float> duration = 0.5f;
        public Ease easeType = Ease.Linear;
        public bool relative;
        public bool useSnapping;
        public bool waitActionFinish = true;

        private string id;


        protected override void OnExecute() {
            // An absolute target within 0.1 units (squared distance 0.01) is treated as reached,
            // and no tween is created.
            if (relative == false) {
                var remainingDistance = agent.position - vector.value;
                if (remainingDistance.sqrMagnitude <= 0.01f) {
                    EndAction(); // already on position
                    return;
                }
            }

            // A fresh id per execution lets OnStop kill this tween alone and leave other tweens on
            // the same body running.
            id = System.Guid.NewGuid().ToString();
            var tweener = agent.DOMove(vector.value, duration.value, useSnapping)
                .SetDelay(delay.value)
                .SetEase(easeType)
                .SetId(id);
            
            if (relative)
                tweener.SetRelative();

            if (!waitActionFinish)
                EndAction();
            else 
                tweener.OnComplete(() => {EndAction();});
            
        }

        protected override void OnStop() {
            // Without waiting, the action already ended and the tween plays on; passing false
            // kills without jumping to the end position.
            if(waitActionFinish)
                DOTween.Kill(id, false);
        }



    }
}
