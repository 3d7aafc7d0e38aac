/*
 * Fades a non-interactive "no more items" label in and out with DOTween on a CanvasGroup. Awake
 * makes sure a CanvasGroup exists and starts it hidden. OnNoMoreItemsChanged animates toward a
 * requested state, and SetImmediate snaps to it without animation. currentShownState holds the
 * requested target, while IsShown reads the real alpha, so the two can differ during a fade.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

/// <summary>
/// 通用"无更多项目"文本控制器
/// </summary>
public class GenericNoMoreItemsController : MonoBehaviour
{
    public float fadeDuration = 0.25f;
    public Ease fadeEase = Ease.Linear;

    public TMP_Text tmpText;
    public CanvasGroup canvasGroup;
    protected bool currentShownState = false; 

    protected virtual void Awake()
    {
        if (canvasGroup == null)
        {
            canvasGroup = this.GetComponent<CanvasGroup>();
            if (canvasGroup == null) canvasGroup = this.gameObject.AddComponent<CanvasGroup>();
        }

        //初始化为隐藏，禁用交互
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        currentShownState = false;
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
        // This stops a running fade, and alpha stays wherever the tween stopped, while
        // currentShownState keeps the target.
        DOTween.Kill(canvasGroup);
    }

    protected void OnNoMoreItemsChanged(bool show)
    {
        // 如果状态没变，直接返回
        if (currentShownState == show) return;
        currentShownState = show;

        // The fade in progress is killed, so a reversed request starts from the current alpha
        // instead of running against the old tween.
        DOTween.Kill(canvasGroup);

        if (show)
        {
            // The duration floor keeps a zero or negative fadeDuration out of the tween.
            // SetUpdate(true) runs the fade on unscaled time, so it still plays when
            // Time.timeScale is 0.
            canvasGroup.DOFade(1f, Mathf.Max(0.0001f, fadeDuration))
                       .SetEase(fadeEase)
                       .OnStart(() =>
                       {
                           // 显示阶段保持禁用交互
                           canvasGroup.interactable = false;
                           canvasGroup.blocksRaycasts = false;
                       })
                       .SetUpdate(true);
        }
        else
        {
            canvasGroup.DOFade(0f, Mathf.Max(0.0001f, fadeDuration))
                       .SetEase(fadeEase)
                       .OnComplete(() =>
                       {
                           // 隐藏完成后保持禁用交互
                           canvasGroup.interactable = false;
                           canvasGroup.blocksRaycasts = false;
                       })
                       .SetUpdate(true);
        }
    }
    
    /// <summary>
    /// 立即设置显示状态，不播放动画
    /// </summary>
    /// <param name="show">true显示，false隐藏</param>
    public void SetImmediate(bool show)
    {
        DOTween.Kill(canvasGroup);
        canvasGroup.alpha = show ? 1f : 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        currentShownState = show;
    }
    
    /// <summary>
    /// 检查当前是否显示
    /// </summary>
    public bool IsShown()
    {
        return canvasGroup != null && canvasGroup.alpha > 0.5f;
    }
}
