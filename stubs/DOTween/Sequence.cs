// Stand-in for the DOTween add-on (DG.Tweening): sequences of tweens, intervals and callbacks on one timeline.
using System.Collections.Generic;

namespace DG.Tweening
{
    // A timeline of nested tweens and callbacks; its duration is the end of its last item.
    // Callbacks fire when the play head passes them (either way in a yoyo loop), once per loop.
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            internal float start;
            internal Tween tween;
            internal TweenCallback callback;
            internal bool fired;
        }

        private readonly List<Item> _items = new List<Item>();
        private float _lastStart;
        private int _firedLoop = -1;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        private void Add(float at, Tween tween, TweenCallback callback)
        {
            if (started)
                return; // a sequence is built before it starts
            if (tween != null)
            {
                if (!tween.active || tween.owner != null || tween == this)
                    return;
                tween.owner = this;
                tween.playing = false;
            }
            var item = new Item { start = at, tween = tween, callback = callback };
            int index = _items.Count;
            while (index > 0 && _items[index - 1].start > at)
                index--;
            _items.Insert(index, item);
            float end = at + (tween != null ? tween.FullLength : 0f);
            if (end > duration)
                duration = end;
            _lastStart = at;
        }

        internal void DoAppend(Tween tween) { Add(duration, tween, null); }
        internal void DoJoin(Tween tween) { Add(_lastStart, tween, null); }
        internal void DoInsert(float at, Tween tween) { Add(at, tween, null); }
        internal void DoAppendInterval(float interval)
        {
            if (!started)
                duration += interval;
        }
        internal void DoAppendCallback(TweenCallback callback) { Add(duration, null, callback); }

        internal override void Startup() { }

        internal override void Apply(int loopIndex, float pos)
        {
            if (loopIndex != _firedLoop)
            {
                _firedLoop = loopIndex;
                foreach (Item item in _items)
                    item.fired = false;
            }
            bool backwards = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
            float head = backwards ? duration - pos : pos;
            int count = _items.Count;
            for (int k = 0; k < count && active; k++)
            {
                Item item = _items[backwards ? count - 1 - k : k];
                if (item.tween != null)
                {
                    item.tween.Goto(head - item.start);
                }
                else if (!item.fired && (backwards ? item.start >= head : item.start <= head))
                {
                    item.fired = true;
                    Fire(item.callback);
                }
            }
        }

        // Complete(): nested tweens go to their end; the sequence's own callbacks are not fired.
        internal override void ApplyEnd()
        {
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            float head = backwards ? 0f : duration;
            foreach (Item item in _items)
            {
                if (item.tween != null)
                    item.tween.Goto(head - item.start);
            }
        }

        internal override void RewindValues()
        {
            for (int k = _items.Count - 1; k >= 0; k--)
            {
                Tween tween = _items[k].tween;
                if (tween != null)
                {
                    tween.Goto(0f);
                    tween.ResetGoto();
                }
                _items[k].fired = false;
            }
            _firedLoop = -1;
        }

        internal override void Release()
        {
            foreach (Item item in _items)
            {
                if (item.tween != null && item.tween.active)
                    item.tween.Release();
            }
            base.Release();
        }
    }
}
