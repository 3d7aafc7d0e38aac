// Stand-in for DOTween's UI module: shortcuts for Graphic, CanvasGroup, RectTransform and ScrollRect.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => TweenManager.Register(TweenerCore.Float(() => target.alpha, a => target.alpha = a, endValue, duration, target));

        /// <summary>Fades only the alpha; the colour channels are left as they are at each step.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => TweenManager.Register(TweenerCore.Float(() => target.color.a, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration, target));

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => TweenManager.Register(TweenerCore.Color(() => target.color, c => target.color = c, endValue, duration, target));

        /// <summary>
        /// This and the other RectTransform and ScrollRect shortcuts here take no snapping option,
        /// whereas DOTween's versions can round the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => TweenManager.Register(TweenerCore.Vector2(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, target));

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
            => TweenManager.Register(TweenerCore.Float(() => target.anchoredPosition.x,
                x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, target));

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => TweenManager.Register(TweenerCore.Float(() => target.anchoredPosition.y,
                y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, target));

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
            => TweenManager.Register(TweenerCore.Vector2(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, target));

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration)
            => TweenManager.Register(TweenerCore.Float(() => target.horizontalNormalizedPosition,
                v => target.horizontalNormalizedPosition = v, endValue, duration, target));

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration)
            => TweenManager.Register(TweenerCore.Float(() => target.verticalNormalizedPosition,
                v => target.verticalNormalizedPosition = v, endValue, duration, target));
    }
}
