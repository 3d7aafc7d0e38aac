/*
 * Extends Unity's Button so that, besides the normal selection-state transitions, it tweens a
 * color on a private copy of the target Image's material. The color brightens on pointer enter and
 * returns to a stored default on pointer exit. Start clones the material and records that default,
 * so the hover methods do nothing until Start has run in play mode with a usable material. Each
 * hover change kills the running DOTween tween before starting a new one, and OnDestroy kills the
 * tween and destroys the clone.
 */
using Spine;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

// 主菜单按钮组件，支持鼠标悬停/点击时的材质特效过渡
public class MainMenuButton : Button
{
    public Image targetObject;              // 目标渲染对象（优先使用 Shader 的 _NormalColor 属性）
    /// <summary>
    /// Used as a power of two in AnimateToHighlight: 1 doubles the RGB channels, 0 leaves them
    /// unchanged and negative values darken them.
    /// </summary>
    public float highlightIntensity = 1f;   // 高亮强度（亮度倍增系数，>1 时过曝）
    public float defaultIntensity;          // 默认强度（记录未使用，保留）
    /// <summary>
    /// Both the highlight tween and the return tween use this duration.
    /// </summary>
    public float tweenDuration = 0.2f;      // 颜色动画时长（秒）

    private Material targetMaterial;        // 运行时材质实例（避免修改共享材质）
    private Tween currentTween;             // 当前正在执行的颜色动画
    /// <summary>
    /// Captured once in Start. Every pointer exit tweens back to this value, not to the color seen
    /// just before the hover.
    /// </summary>
    private Color defaultColor;             // 默认材质颜色（用于恢复）

    protected override void Start()
    {
        base.Start();

        // 只有游戏运行时才克隆材质（编辑模式直接修改预制体会永久污染）
        if (!Application.isPlaying)
            return;

        if (targetObject == null)
            return;

        // 材质引用存在时以其是否有效为准，否则以精灵贴图是否存在为准
        Material sourceMat = (targetObject.material is Material currentMat ? (bool)currentMat : targetObject.sprite?.texture != null) ? targetObject.material : null;
        if (sourceMat == null)
        {
            Debug.LogWarning("MainMenuButton: targetObject.material is null.");
            return;
        }

        // 克隆材质，确保每个按钮独立控制自己的材质实例
        targetMaterial = Instantiate(sourceMat);
        targetObject.material = targetMaterial;

        // 保存默认颜色，OnPointerExit 时使用
        if (targetMaterial.HasProperty("_NormalColor"))
        {
            // Both tween methods use the same HasProperty check on the same material, so the
            // stored default and the tweened value refer to the same channel.
            defaultColor = targetMaterial.GetColor("_NormalColor");
        }
        else
        {
            defaultColor = targetMaterial.color;
        }
    }

    // 鼠标进入按钮区域时触发高亮效果
    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        // When the button is not interactable, the base handler still runs, but no state change or
        // tween starts.
        if (!IsInteractable())
            return;
        // Passing false for instant lets the Selectable's configured transition animate instead of
        // snapping.
        DoStateTransition(SelectionState.Highlighted, false);
        AnimateToHighlight();
    }

    // 鼠标离开按钮区域时恢复默认颜色
    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (!IsInteractable())
            return;
        DoStateTransition(SelectionState.Normal, false);
        AnimateToNormal();
    }

    // 鼠标按下时进入按压状态
    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (!IsInteractable())
            return;
        // Pressed only changes the Selectable state; the material keeps whatever hover color it
        // has.
        DoStateTransition(SelectionState.Pressed, false);
    }

    // 鼠标松开时恢复高亮状态
    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (!IsInteractable())
            return;
        DoStateTransition(SelectionState.Highlighted, false);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
    }

    // 动画到高亮状态：将颜色乘以 2^highlightIntensity 使材质过曝发光
    private void AnimateToHighlight()
    {
        if (targetMaterial == null)
            return;

        // Killing first stops two tweens from writing the same property. The color stays where the
        // killed tween left it, so the new tween starts from that in-between value.
        currentTween?.Kill();

        // 计算目标高亮颜色：按 2 的 highlightIntensity 次幂缩放
        float intensityScale = Mathf.Pow(2f, highlightIntensity);

        // 优先读取 _NormalColor（自定义 Shader 属性），回退到默认 color 属性
        Color startColor = targetMaterial.HasProperty("_NormalColor")
            ? targetMaterial.GetColor("_NormalColor")
            : targetMaterial.color;

        Color targetColor = new Color(
            startColor.r * intensityScale,
            startColor.g * intensityScale,
            startColor.b * intensityScale,
            startColor.a
        );

        if (targetMaterial.HasProperty("_NormalColor"))
        {
            currentTween = DOTween.To(
                () => targetMaterial.GetColor("_NormalColor"),
                x => targetMaterial.SetColor("_NormalColor", x),
                targetColor,
                tweenDuration
            ).SetUpdate(true); // 使用无缩放时间，菜单暂停时动画仍正常播放
        }
        else
        {
            currentTween = DOTween.To(
                () => targetMaterial.color,
                x => targetMaterial.color = x,
                targetColor,
                tweenDuration
            ).SetUpdate(true);
        }
    }

    // 动画回到默认颜色
    private void AnimateToNormal()
    {
        if (targetMaterial == null)
            return;

        currentTween?.Kill();

        // The target is the value from Start, not a scaled one, so exit undoes any amount of
        // brightening.
        Color targetColor = defaultColor;

        if (targetMaterial.HasProperty("_NormalColor"))
        {
            currentTween = DOTween.To(
                () => targetMaterial.GetColor("_NormalColor"),
                x => targetMaterial.SetColor("_NormalColor", x),
                targetColor,
                tweenDuration
            ).SetUpdate(true);
        }
        else
        {
            currentTween = DOTween.To(
                () => targetMaterial.color,
                x => targetMaterial.color = x,
                targetColor,
                tweenDuration
            ).SetUpdate(true);
        }
    }

    // 销毁时清理动画和运行时实例化的材质，防止内存泄漏
    protected override void OnDestroy()
    {
        currentTween?.Kill();
        if (targetMaterial != null)
        {
            // Destroy is deferred and only allowed in play mode, so edit mode uses
            // DestroyImmediate.
            if (Application.isPlaying)
                Destroy(targetMaterial);
            else
                DestroyImmediate(targetMaterial);
        }
        base.OnDestroy();
    }
}
