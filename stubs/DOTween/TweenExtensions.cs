// Stand-in for DOTween's DG.Tweening: TweenExtensions (controlling and querying a tween).
using UnityEngine;

namespace DG.Tweening
{
    public static partial class TweenExtensions
    {
        /// <summary>Kills the tween; with complete it first jumps to the end and fires OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.parent != null) return;
            t.Kill(complete);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && t.parent == null) t.isPlaying = true;
            return t;
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            float length = includeLoops ? t.FullDuration : t.duration;
            if (length <= 0f) return t.isComplete ? 1f : 0f;
            float elapsed = includeLoops ? t.position : t.position - (float)System.Math.Floor(t.position / t.duration) * t.duration;
            if (!includeLoops && t.isComplete) elapsed = t.duration;
            return System.Math.Min(1f, elapsed / length);
        }

        /// <summary>For yield return in a coroutine: waits until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitForTweenCompletion(t);

        sealed class WaitForTweenCompletion : CustomYieldInstruction
        {
            readonly Tween tween;

            public WaitForTweenCompletion(Tween tween) => this.tween = tween;

            public override bool keepWaiting => tween != null && tween.active && !tween.isComplete;
        }
    }
}
