/*
 * Shows a full-screen image through one DOTween sequence: fade in, hold, then fade out, after
 * which the object is deactivated. SetUpdate(true) runs the sequence on unscaled time. If there is
 * no CanvasGroup, the same durations become plain intervals, so the object still stays visible for
 * the total time before it hides. With the defaults, the whole sequence lasts 0.2 + 1 + 0.3 = 1.5
 * seconds.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 阿哈时刻全屏立绘：Play 时激活并淡入，短暂停留后淡出并隐藏。
/// 使用真实时间播放，不受时间缩放影响；不拦截点击。
/// </summary>
public class AhaMomentSplash : MonoBehaviour
{
    [Header("组件引用")]
    [SerializeField] private CanvasGroup canvasGroup;

    [Header("时长（秒，真实时间）")]
    [SerializeField] private float fadeInDuration = 0.2f;
    [SerializeField] private float holdDuration = 1f;
    [SerializeField] private float fadeOutDuration = 0.3f;

    private Sequence sequence;

    /// <summary>
    /// 播放立绘（播放中再次调用会从头重播）
    /// </summary>
    public void Play()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        // Kill without completing does not fire the old OnComplete, so the previous Hide cannot
        // cut the replay short.
        sequence?.Kill();
        gameObject.SetActive(true);

        sequence = DOTween.Sequence().SetUpdate(true);

        if (canvasGroup != null)
        {
            // Raycast blocking is turned off so the image never intercepts clicks.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.alpha = 0f;
            sequence.Append(canvasGroup.DOFade(1f, fadeInDuration));
        }
        else
        {
            sequence.AppendInterval(fadeInDuration);
        }

        sequence.AppendInterval(holdDuration);

        if (canvasGroup != null)
        {
            sequence.Append(canvasGroup.DOFade(0f, fadeOutDuration));
        }
        else
        {
            sequence.AppendInterval(fadeOutDuration);
        }

        // Hide clears the sequence reference before deactivating the object.
        sequence.OnComplete(Hide);
    }

    private void Hide()
    {
        sequence = null;
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Stops a running sequence so it does not outlive this component.
        sequence?.Kill();
        sequence = null;
    }
}
