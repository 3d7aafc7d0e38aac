// Stand-in for DOTween's DG.Tweening: ShortcutExtensions (Transform, Camera, Material shortcuts and DOKill).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        /// <summary>
        /// DOMove, DOLocalMove and DOLocalMoveX take no snapping option here, whereas in DOTween
        /// that option rounds the moved values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => TweenManager.Register(TweenerCore.Vector3(() => target.position, v => target.position = v, endValue, duration, target));

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => TweenManager.Register(TweenerCore.Vector3(() => target.localPosition, v => target.localPosition = v, endValue, duration, target));

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
            => TweenManager.Register(TweenerCore.Float(() => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(x, p.y, p.z);
            }, endValue, duration, target));

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => TweenManager.Register(TweenerCore.Vector3(() => target.localScale, v => target.localScale = v, endValue, duration, target));

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => TweenManager.Register(Rotation(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, mode, target));

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => TweenManager.Register(Rotation(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, mode, target));

        /// <summary>Swings the scale by punch and back to where it was, vibrato times, bouncing back by elasticity.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var tween = TweenerCore.Vector3(() => target.localScale, v => target.localScale = v, Vector3.zero, duration, target);
            tween.lerp = (start, _, t) =>
            {
                float wave = (float)Math.Sin(Math.PI * Math.Max(1, vibrato) * t);
                if (wave < 0f) wave *= Mathf.Clamp01(elasticity);
                return TweenerCore.AddV3(start, punch * (wave * (1f - t)));
            };
            return TweenManager.Register(tween);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => target.DOShakePosition(duration, new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut);

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var tween = Shake(() => target.localPosition, v => target.localPosition = v, duration, strength, vibrato, randomness, fadeOut, target);
            if (snapping)
            {
                var lerp = tween.lerp;
                tween.lerp = (a, b, t) =>
                {
                    Vector3 v = lerp(a, b, t);
                    return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
                };
            }
            return TweenManager.Register(tween);
        }

        /// <summary>
        /// This always fades out and has no fadeOut argument, whereas DOTween's DOShakeRotation
        /// lets the caller turn the fade off.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f)
            => TweenManager.Register(Shake(() => target.localEulerAngles, v => target.localEulerAngles = v, duration, strength, vibrato, randomness, true, target));

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
            => TweenManager.Register(TweenerCore.Float(() => target.fieldOfView, v => target.fieldOfView = v, endValue, duration, target));

        public static Tweener DOFloat(this Material target, float endValue, int propertyID, float duration)
            => TweenManager.Register(TweenerCore.Float(() => target.GetFloat(propertyID), v => target.SetFloat(propertyID, v), endValue, duration, target));

        /// <summary>Kills the tweens that have this component as their target.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);

        static TweenerCore<Vector3> Rotation(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration,
            RotateMode mode, object target)
        {
            var tween = TweenerCore.Vector3(getter, setter, endValue, duration, target);
            if (mode == RotateMode.Fast)
            {
                // Each axis takes the short way round.
                tween.lerp = (a, b, t) => new Vector3(a.x + ShortAngle(a.x, b.x) * t, a.y + ShortAngle(a.y, b.y) * t, a.z + ShortAngle(a.z, b.z) * t);
            }
            return tween;
        }

        static float ShortAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        /// <summary>Moves a value through random offsets around its start and back to it at the end.</summary>
        internal static TweenerCore<Vector3> Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength,
            int vibrato, float randomness, bool fadeOut, object target)
        {
            int count = Math.Max(2, (int)(Math.Max(1, vibrato) * duration));
            var points = new Vector3[count + 1];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 1; i < count; i++)
            {
                float decay = fadeOut ? 1f - (float)i / count : 1f;
                float radians = angle * Mathf.Deg2Rad;
                points[i] = new Vector3((float)Math.Cos(radians) * strength.x, (float)Math.Sin(radians) * strength.y,
                    UnityEngine.Random.Range(-1f, 1f) * strength.z) * decay;
                angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
            }
            var tween = TweenerCore.Vector3(getter, setter, Vector3.zero, duration, target);
            tween.lerp = (start, _, t) =>
            {
                float f = Mathf.Clamp01(t) * count;
                int i = Math.Min((int)f, count - 1);
                return TweenerCore.AddV3(start, TweenerCore.LerpV3(points[i], points[i + 1], f - i));
            };
            return tween;
        }
    }
}
