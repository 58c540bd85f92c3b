// Stand-in for DOTween's entry points: the tween manager ticked by the frame, DOTween.To/Sequence, DOVirtual, the
// Transform and SpriteRenderer shortcuts, and the settings and control extensions.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new();

        // Normal tweens advance after Update by the frame's scaled time, Fixed ones in each fixed step.
        static DOTween()
        {
            Engine.AfterUpdate += () => Tick(UpdateType.Normal, Time.deltaTime);
            Engine.FixedStep += () => Tick(UpdateType.Fixed, Time.fixedDeltaTime);
            Engine.Resetting += () =>
            {
                tweens.ForEach(tween => tween.active = false);
                tweens.Clear();
            };
        }

        static void Tick(UpdateType updateType, float deltaTime)
        {
            foreach (var tween in tweens.ToArray())
                if (tween.active && tween.updateType == updateType)
                {
                    if (tween.TargetGone)
                        tween.active = false;
                    else
                        tween.GoTo(tween.elapsed + deltaTime);
                }
            tweens.RemoveAll(tween => !tween.active);
        }

        static T Add<T>(T tween) where T : Tween
        {
            tweens.Add(tween);
            return tween;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Add(new Tweener(getter, setter, endValue, duration));

        public static Sequence Sequence() => Add(new Sequence());
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) =>
            DOTween.To(() => from, value => onVirtualUpdate(value), to, duration);
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// DOTween's DOMoveY also takes a snapping flag that rounds the value to whole numbers.
        /// This one has no such flag, so the y position is always set unrounded.
        /// </summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.position.y, y =>
            {
                var position = target.position;
                position.y = y;
                target.position = position;
            }, endValue, duration).SetTarget(target);
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            DOTween.To(() => target.color.a, alpha =>
            {
                var color = target.color;
                color.a = alpha;
                target.color = color;
            }, endValue, duration).SetTarget(target);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        // loops -1: forever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>
        /// DOTween's SetUpdate also takes an isIndependentUpdate flag for running on unscaled time.
        /// This stub keeps only the update type, so every tween here advances on scaled time.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween
        {
            t.updateType = updateType;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // Stops the tween where it is; OnComplete is called only with complete true, after it jumps to its end.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete && t.active && t.loops >= 0)
                t.GoTo(t.FullDuration);
            t.active = false;
        }

        public static bool IsActive(this Tween t) => t != null && t.active;
    }
}
