// Stand-in for DOTween's DG.Tweening: DOTween, callbacks, getter/setter delegates and the enums.
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Linear,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        OutQuart,
        OutCirc,
        InBack,
        OutBack,
        InOutBack,
        OutElastic,
        Flash
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    public static partial class DOTween
    {
        /// <summary>
        /// All three settings are ignored and nothing is returned here, whereas DOTween applies
        /// them and returns an object for further setup.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, object logBehaviour = null)
        {
            TweenManager.EnsureHooked();
        }

        /// <summary>
        /// Both capacities are ignored here, whereas DOTween sizes its tween pools from them.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            TweenManager.EnsureHooked();
        }

        public static Sequence Sequence() => TweenManager.Register(new Sequence());

        public static int Kill(object targetOrId, bool complete = false) => TweenManager.KillBy(targetOrId, complete);

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenManager.Register(TweenerCore.Float(getter, setter, endValue, duration));

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => TweenManager.Register(TweenerCore.Int(getter, setter, endValue, duration));

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => TweenManager.Register(TweenerCore.Vector2(getter, setter, endValue, duration, null));

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => TweenManager.Register(TweenerCore.Vector3(getter, setter, endValue, duration, null));

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => TweenManager.Register(TweenerCore.Color(getter, setter, endValue, duration));
    }
}
