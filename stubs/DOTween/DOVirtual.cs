// Stand-in for DOTween's DG.Tweening: DOVirtual (tweens that drive a callback instead of a target).
namespace DG.Tweening
{
    public static partial class DOVirtual
    {
        /// <summary>Tweens a float from one value to another, handing each step's value to the callback.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            return DOTween.To(() => value, x =>
            {
                value = x;
                onVirtualUpdate(x);
            }, to, duration);
        }

        /// <summary>Calls the callback after the delay; ignoreTimeScale runs the wait on unscaled time.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
            => DOTween.Sequence().AppendInterval(delay).AppendCallback(callback).SetUpdate(ignoreTimeScale);
    }
}
