// Stand-in for DOTween's Sprite module: SpriteRenderer shortcuts.
using UnityEngine;

namespace DG.Tweening
{
    public static partial class DOTweenModuleSprite
    {
        /// <summary>Fades only the alpha; the colour channels are left as they are at each step.</summary>
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => TweenManager.Register(TweenerCore.Float(() => target.color.a, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration, target));
    }
}
