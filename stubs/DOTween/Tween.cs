// Stand-in for DOTween's DG.Tweening: Tween, Tweener and the value tweeners behind them.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract partial class Tween
    {
        internal object target;
        internal object id;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal Sequence parent;

        internal bool active = true;
        internal bool isPlaying = true;
        internal bool started;
        internal bool isComplete;
        internal float elapsedDelay;
        internal float position;

        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;

        internal bool IsInfinite => loops < 0;

        /// <summary>Length after the delay, all loops included (one loop when the loops are infinite).</summary>
        internal float FullDuration => duration * (loops < 0 ? 1 : Math.Max(1, loops));

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        internal virtual void Startup() { }

        /// <summary>Shows the tween at the eased fraction of one loop.</summary>
        internal abstract void Render(float easedFraction);

        /// <summary>Called by the manager for root tweens: spends the delay, then moves along.</summary>
        internal void Step(float dt)
        {
            if (delay > 0f && elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            Goto(position + dt);
        }

        /// <summary>Moves to the given time after the delay, firing start, update and complete.</summary>
        internal void Goto(float time)
        {
            if (!active) return;
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
                if (!active) return;
            }

            float full = IsInfinite ? float.PositiveInfinity : FullDuration;
            time = Math.Max(0f, Math.Min(time, full));
            if (duration <= 0f)
            {
                RenderLoop(Math.Max(1, loops) - 1, 1f);
            }
            else
            {
                int oldLoop = LoopIndex(position);
                int newLoop = LoopIndex(time);
                if (newLoop > oldLoop)
                {
                    // Pass through the end of the current loop and the start of the next one.
                    RenderLoop(oldLoop, 1f);
                    RenderLoop(newLoop, 0f);
                }
                else if (newLoop < oldLoop)
                {
                    RenderLoop(oldLoop, 0f);
                    RenderLoop(newLoop, 1f);
                }
                float local = time >= full ? 1f : (time - newLoop * duration) / duration;
                RenderLoop(newLoop, local);
            }
            position = time;
            if (!active) return;
            onUpdate?.Invoke();

            if (time >= full)
            {
                if (!isComplete)
                {
                    isComplete = true;
                    onComplete?.Invoke();
                    if (parent == null && autoKill) Kill();
                }
            }
            else
            {
                isComplete = false;
            }
        }

        int LoopIndex(float time)
        {
            if (duration <= 0f) return 0;
            int index = (int)Math.Floor(time / duration);
            if (!IsInfinite && index >= loops) index = Math.Max(1, loops) - 1;
            return index;
        }

        void RenderLoop(int loopIndex, float local)
        {
            bool backwards = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
            float t = backwards ? 1f - local : local;
            Render(EaseCurves.Evaluate(ease, t));
        }

        /// <summary>Jumps to the end (firing OnComplete) and, if it auto-kills, kills it.</summary>
        internal void CompleteNow()
        {
            if (!active || isComplete) return;
            elapsedDelay = delay;
            if (!IsInfinite)
            {
                Goto(FullDuration);
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
                if (!active) return;
            }
            RenderLoop(0, 1f);
            isComplete = true;
            onComplete?.Invoke();
            if (parent == null && autoKill) Kill();
        }

        internal void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) CompleteNow();
            if (!active) return;
            active = false;
            isPlaying = false;
            OnKilled();
            onKill?.Invoke();
        }

        internal virtual void OnKilled() { }
    }

    public abstract partial class Tweener : Tween
    {
        internal abstract void SetFrom(float value, bool setImmediately, bool isRelative);
        internal abstract void SetFrom(Vector3 value, bool setImmediately, bool isRelative);
    }

    /// <summary>A tweener that moves one value from its start to its end through a lerp.</summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        internal DOGetter<T> getter;
        internal DOSetter<T> setter;
        internal T startValue;
        internal T endValue;
        internal Func<T, T, float, T> lerp;
        internal Func<T, T, T> add;
        internal Func<float, T, T> fromFloat;
        bool hasFrom;

        internal override void Startup()
        {
            if (!hasFrom) startValue = getter();
        }

        internal override void Render(float easedFraction)
        {
            // A destroyed target is only skipped here and the tween keeps running, whereas DOTween
            // in safe mode kills such a tween.
            if (TargetDestroyed) return;
            setter(lerp(startValue, endValue, easedFraction));
        }

        internal override void SetFrom(float value, bool setImmediately, bool isRelative)
        {
            if (fromFloat == null) throw new InvalidOperationException("From(float) is not supported by this tween.");
            SetFromValue(fromFloat(value, getter()), setImmediately, isRelative);
        }

        internal override void SetFrom(Vector3 value, bool setImmediately, bool isRelative)
        {
            if (!(value is T v)) throw new InvalidOperationException("From(Vector3) is not supported by this tween.");
            SetFromValue(v, setImmediately, isRelative);
        }

        void SetFromValue(T value, bool setImmediately, bool isRelative)
        {
            T current = getter();
            startValue = isRelative ? add(current, value) : value;
            hasFrom = true;
            if (setImmediately && !TargetDestroyed) setter(startValue);
        }
    }

    internal static class TweenerCore
    {
        internal static TweenerCore<T> Create<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<float, T, T> fromFloat = null, object target = null)
        {
            return new TweenerCore<T>
            {
                getter = getter, setter = setter, endValue = endValue, duration = duration,
                lerp = lerp, add = add, fromFloat = fromFloat, target = target
            };
        }

        internal static TweenerCore<float> Float(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, object target = null)
            => Create(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (f, _) => f, target);

        internal static TweenerCore<int> Int(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => Create(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t), (a, b) => a + b);

        internal static TweenerCore<Vector2> Vector2(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration, object target)
            => Create(getter, setter, endValue, duration, LerpV2, (a, b) => new Vector2(a.x + b.x, a.y + b.y), null, target);

        internal static TweenerCore<Vector3> Vector3(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, object target)
            => Create(getter, setter, endValue, duration, LerpV3, AddV3, (f, _) => new UnityEngine.Vector3(f, f, f), target);

        internal static TweenerCore<Color> Color(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration, object target = null)
            => Create(getter, setter, endValue, duration, LerpColor,
                (a, b) => new UnityEngine.Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a), null, target);

        internal static Vector2 LerpV2(Vector2 a, Vector2 b, float t)
            => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);

        internal static Vector3 LerpV3(Vector3 a, Vector3 b, float t)
            => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);

        internal static Vector3 AddV3(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        internal static Color LerpColor(Color a, Color b, float t)
            => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    internal static class EaseCurves
    {
        const float Back = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                // Flash is plain linear here, whereas DOTween's Flash ease makes the value flash
                // back and forth between its start and end.
                case Ease.Flash: return t;
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) * (2 - 2 * t) / 2;
                case Ease.OutQuart: return 1 - (1 - t) * (1 - t) * (1 - t) * (1 - t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InBack: return (Back + 1) * t * t * t - Back * t * t;
                case Ease.OutBack:
                {
                    float u = t - 1;
                    return 1 + (Back + 1) * u * u * u + Back * u * u;
                }
                case Ease.InOutBack:
                {
                    const float c = Back * 1.525f;
                    float u = 2 * t;
                    return t < 0.5f
                        ? u * u * ((c + 1) * u - c) / 2
                        : ((u - 2) * (u - 2) * ((c + 1) * (u - 2) + c) + 2) / 2;
                }
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * (2 * Math.PI / 3)) + 1);
                default: return t;
            }
        }
    }
}
