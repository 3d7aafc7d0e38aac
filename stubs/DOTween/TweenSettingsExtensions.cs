// Stand-in for DOTween's DG.Tweening: TweenSettingsExtensions (tween settings, callbacks, From and sequence building).
using UnityEngine;

namespace DG.Tweening
{
    public static partial class TweenSettingsExtensions
    {
        /// <summary>
        /// Unlike DOTween, whose setters leave a killed (inactive) tween unchanged, the setters in
        /// this stub also change a tween that has been killed.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.started) t.delay = delay;
            return t;
        }

        /// <summary>
        /// Zero becomes one here as in DOTween, but DOTween also turns any count below -1 into -1,
        /// while this stub keeps such a count as given.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || t.started) return t;
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null) t.target = target;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null) t.id = id;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onKill = action;
            return t;
        }

        /// <summary>Runs the tween from the given value to the end value it was made with.</summary>
        public static Tweener From(this Tweener t, float fromValue, bool setImmediately = true, bool isRelative = false)
        {
            t?.SetFrom(fromValue, setImmediately, isRelative);
            return t;
        }

        public static Tweener From(this Tweener t, Vector3 fromValue, bool setImmediately = true, bool isRelative = false)
        {
            t?.SetFrom(fromValue, setImmediately, isRelative);
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s?.Add(s.duration, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s?.Add(s.lastInsertTime, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s?.Add(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null)
            {
                s.lastInsertTime = s.duration;
                s.duration += interval;
            }
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            s?.Prepend(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s?.AddCallback(s.duration, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            s?.AddCallback(atPosition, callback);
            return s;
        }
    }
}
