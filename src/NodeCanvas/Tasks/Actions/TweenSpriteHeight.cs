/*
 * Tweens the agent's SpriteHeight to a target height with delay, easing and looping. In waiting
 * mode the action ends only from the tween's completion callback; otherwise it ends right after
 * the tween starts and the tween keeps running. On stop in waiting mode, a still-playing tween
 * completes to its end value, while one that is not playing is killed.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using CrossingSouls;

using DG.Tweening;

namespace NodeCanvas.Tasks.Actions {

    [Category("✫ Crossing Souls")]
    public class TweenSpriteHeight : ActionTask<ObjectWorldPosition> {

        public BBParameter<float> delay = 0f;
        public BBParameter<float> duration = 0.5f;
        public Ease easeType = Ease.Linear;
        public int loops = 1;
        public LoopType loopType;
        public bool waitActionFinish = true;

        public BBParameter<float> height;

        private Tween _tween;

        protected override void OnExecute() {
            _tween = DOTween.To(() => agent.SpriteHeight, (x) => agent.SpriteHeight = x, height.value , duration.value)
                .SetDelay(delay.value)
                .SetEase(easeType)
                .SetLoops(loops, loopType)
                .OnComplete(() => { if (waitActionFinish) EndAction(true); });

            if (!waitActionFinish)
                EndAction();

           
        }

        protected override void OnStop() {
            if (!waitActionFinish)
                return;
            // Completing snaps SpriteHeight to the final value instead of leaving it mid-tween.
            if (_tween.IsPlaying())
                _tween.Complete();
            else
                _tween.Kill();
        }
    }
}
