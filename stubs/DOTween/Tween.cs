// Stand-in for DOTween's tweens: a tweener drives one float from its start to its end value, a sequence plays
// tweens and callbacks on a timeline.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, InQuad, OutQuad }
    public enum LoopType { Restart, Yoyo }
    public enum UpdateType { Normal, Fixed }

    public abstract class Tween
    {
        internal float duration, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal UpdateType updateType;
        internal object target;
        internal TweenCallback onComplete;
        internal bool active = true;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        // DOTween's safe mode: a tween whose target was destroyed is killed without a word.
        internal virtual bool TargetGone => target is UnityEngine.Object unityObject && unityObject == null;

        // Puts the tween at a time from its start; at its full duration it calls OnComplete and dies.
        internal void GoTo(float time)
        {
            elapsed = time;
            var full = FullDuration;
            // The margin absorbs float drift from summed frame times (5 × 0.02 falls short of 0.1).
            var done = time + 1e-5f >= full;
            var loop = done ? loops - 1 : duration > 0f ? (int)(time / duration) : 0;
            var position = done ? duration : time - loop * duration;
            Render(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - position : position);
            if (!done || !active)
                return;
            onComplete?.Invoke();
            active = false;
        }

        internal abstract void Render(float position);
    }

    public class Tweener : Tween
    {
        readonly DOGetter<float> getter;
        readonly DOSetter<float> setter;
        readonly float endValue;
        float startValue;
        bool started;

        internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        // The start value is read when the tween first plays, as DOTween does.
        internal override void Render(float position)
        {
            if (!started)
            {
                started = true;
                startValue = getter();
            }
            var x = duration > 0f ? position / duration : 1f;
            x = ease == Ease.Linear ? x : ease == Ease.InQuad ? x * x : x * (2f - x);
            setter(startValue + (endValue - startValue) * x);
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> items = new();
        float played = -1f;

        internal Sequence() => ease = Ease.Linear;

        internal override bool TargetGone => base.TargetGone || items.Exists(item => item.tween != null && item.tween.TargetGone);

        Sequence Add(float at, Tween tween, TweenCallback callback)
        {
            // A nested tween is played by its sequence only.
            if (tween != null)
                DOTween.tweens.Remove(tween);
            items.Add((at, tween, callback));
            duration = Math.Max(duration, at + (tween?.FullDuration ?? 0f));
            return this;
        }

        public Sequence Append(Tween t) => Add(duration, t, null);
        public Sequence AppendCallback(TweenCallback callback) => Add(duration, null, callback);
        public Sequence Insert(float atPosition, Tween t) => Add(atPosition, t, null);

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        // Plays forward only: parts in the order added, each from its own start time.
        internal override void Render(float position)
        {
            for (var i = 0; i < items.Count && active; i++)
            {
                var (at, tween, callback) = items[i];
                if (position < at)
                    continue;
                if (tween != null && tween.active)
                    tween.GoTo(position - at);
                else if (callback != null && played < at)
                    callback();
            }
            played = position;
        }
    }
}
