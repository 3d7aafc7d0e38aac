/*
 * Opens a panel in stages on unscaled time. The target rect grows from height 0 to heightTarget
 * while the _EffectTime float of a per-image material copy rises to effectTimePeak and falls back
 * to 0, and then the child CanvasGroup fades in. Awake makes the material copy, and PlayAnimation
 * resets the height, _EffectTime and child alpha before it builds the sequence, so every replay
 * starts from the same state.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class UI_WorldDetailDataMenu_Menu_1 : MonoBehaviour
{
    [Header("主 UI 组件")]
    public RectTransform targetRect;
    public Image targetImage;

    [Header("动画参数")]
    public float heightTarget = 512f;
    public float heightDuration = 1f;
    /// <summary>
    /// effectTimePeak is the highest _EffectTime value. effectTimeDuration is split evenly between
    /// the rise and the fall, so a value of 1 gives 0.5 s up and 0.5 s down.
    /// </summary>
    public float effectTimePeak = 0.1f;
    public float effectTimeDuration = 1f;
    public float fadeDuration = 1f;


    [Header("第二阶段组件")]
    public CanvasGroup childCanvasGroup; // 要显示的子面板

    private Material matInstance;

    private void Awake()
    {
        // 通过 Image.material 获取该 UI 的实例材质（不会修改共享材质）
        if (targetImage != null)
        {

            // The copy makes _EffectTime changes affect only this Image. Without it, other UI
            // sharing the material would animate too.
            matInstance = new Material(targetImage.material);   // 实例化材质
            targetImage.material = matInstance;                 // 赋回给 Image


        }

    }

    [ContextMenu("Play Animation")]
    public void PlayAnimation()
    {


        if (targetRect != null)
        {
            // Keeps the width and collapses the height to 0, so the stretch always starts from
            // zero.
            targetRect.sizeDelta = new Vector2(
                targetRect.sizeDelta.x,
                0
            );
        }


        if (matInstance != null)
        {

            matInstance.SetFloat("_EffectTime", 0);

        }
        // 如果有子 UI，先隐藏
        if (childCanvasGroup != null)
        {
            childCanvasGroup.alpha = 0;
        }

        // 创建动画序列
        var seq = DOTween.Sequence()
            // 第一步：高度拉伸
            .SetUpdate(true);


        // Join runs the material sub-sequence alongside the height stretch, and the fade is
        // appended after both finish. For example, with heightDuration 1 and effectTimeDuration 1,
        // the fade runs from 1 s to 2 s.
        seq
        .Append(DOTween.To(
            () => targetRect.sizeDelta,
            x => targetRect.sizeDelta = x,
            new Vector2(targetRect.sizeDelta.x, heightTarget),
            heightDuration
        ))
        // 第二步：材质颜色动画
            .Join(
                DOTween.Sequence()
                .Append(
                DOTween.To(
                    () => 0f,
                    val => matInstance.SetFloat("_EffectTime", val),
                    effectTimePeak,
                    effectTimeDuration / 2
                )
            ).Append(
            DOTween.To(
                () => effectTimePeak,
                val => matInstance.SetFloat("_EffectTime", val),
                0f,
                effectTimeDuration / 2
            )))
            // 第三步：关卡 UI 渐显
            .Append(
                childCanvasGroup
                .DOFade(1f, fadeDuration)
                .SetUpdate(true)
                );


    }
}
