/*
 * Builds one rich-text string from the sections and entries of a credits data asset and pads the
 * scroll content by one viewport height at top and bottom. It then tweens the ScrollRect's
 * vertical normalized position from 1 to 0 at a constant pixel speed on unscaled time. Holding the
 * mouse button or any touch replaces the running tween with one at the fast speed, and releasing
 * switches back to the normal speed. When a tween completes, or after half a second if the content
 * fits in the viewport, it raises the credits prefab-scene unload event. Awake must cache the
 * content rect before StartCredits runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using DG.Tweening;

/// <summary>
/// 制作人员名单滚动系统
/// 最轻量化实现：滚动条驱动，零额外 UI 层
/// </summary>
public class CreditsScroller : MonoBehaviour
{
    [Header("引用")]
    [SerializeField] private CreditsData creditsData;
    /// <summary>
    /// Its content and viewport are read without null checks, so this must be assigned.
    /// </summary>
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private TextMeshProUGUI creditsText;
    [SerializeField] private Image backgroundImage;  // 纯色黑背景图
    /// <summary>
    /// When false, StartCredits has to be called from outside.
    /// </summary>
    [SerializeField] private bool autoStart = true;
    
    // 内容尺寸（从 RectTransform 获取）
    private RectTransform contentRect;
    /// <summary>
    /// Set when the scroll routine starts and cleared in FadeOutAndFinish; while false, Update
    /// ignores input.
    /// </summary>
    private bool isScrolling = false;
    /// <summary>
    /// Records which speed the current tween uses, so Update rebuilds the tween only when the press
    /// state changes.
    /// </summary>
    private bool isFastScrolling = false;
    /// <summary>
    /// Each speed change replaces this tween, and OnDestroy kills it.
    /// </summary>
    private Tweener scrollTween;
    
    /// <summary>
    /// Runs before Start, so contentRect is cached before autoStart triggers StartCredits.
    /// </summary>
    void Awake()
    {
        // 从 ScrollRect 获取 Content 的 RectTransform
        contentRect = scrollRect.content;
        
        // 初始化背景为纯黑
        if (backgroundImage != null)
        {
            backgroundImage.color = Color.black;
        }
        
        // 禁用玩家拖动滚动
        scrollRect.vertical = false;
        // With both axes off, dragging cannot move the content, and only the tween sets the
        // position.
        scrollRect.horizontal = false;
    }
    
    void Start()
    {
        if (autoStart)
        {
            StartCredits();
        }
    }
    
    void Update()
    {
        // Before StartCredits and after the finish, presses are ignored.
        if (!isScrolling) return;
        
        // 检测点击：开始加速
        if (Input.GetMouseButton(0) || Input.touchCount > 0)
        {
            // A press held for several seconds causes one tween swap when it starts and one when
            // it is released, not one per frame.
            if (!isFastScrolling)
            {
                StartFastScroll();
            }
        }
        else
        {
            // 松开：回正常速度
            if (isFastScrolling)
            {
                StopFastScroll();
            }
        }
    }
    
    /// <summary>
    /// 开始播放制作人员名单
    /// </summary>
    public void StartCredits()
    {
        // 生成 RichText
        GenerateCreditsText();
        
        // 开始滚动（滚动条驱动 + SetUpdate 不受 timeScale 影响）
        StartCoroutine(ScrollCreditsRoutine());
    }
    
    /// <summary>
    /// 生成 RichText
    /// </summary>
    private void GenerateCreditsText()
    {
        string fullText = "";
        
        foreach (var section in creditsData.sections)
        {
            // 标题
            string titleColor = ColorUtility.ToHtmlStringRGB(section.titleColor);
            // ToHtmlStringRGB returns six hex digits with no alpha, so "#" is added here and the
            // colour's alpha is dropped.
            fullText += $"<size={section.titleFontSize}><color=#{titleColor}><b>{section.sectionTitle}</b></color></size>\n";
            
            // 条目
            foreach (var entry in section.entries)
            {
                string entryText = entry.name;
                if (entry.isBold)
                {
                    // The bold tag sits inside the size and colour tags added below.
                    entryText = "<b>" + entryText + "</b>";
                }
                
                string entryColor = ColorUtility.ToHtmlStringRGB(entry.textColor);
                entryText = $"<size={entry.fontSize}><color=#{entryColor}>{entryText}</color></size>";
                
                fullText += entryText + "\n";
                
                // 条目间距
                for (int i = 0; i < Mathf.FloorToInt(entry.spacingAfter); i++)
                {
                    // The spacing is floored, so 2.7 adds two blank lines and any value below 1
                    // adds none.
                    fullText += "\n";
                }
            }
            
            // 段落间距
            for (int i = 0; i < Mathf.FloorToInt(section.spacingAfterSection); i++)
            {
                // Section spacing is floored the same way as entry spacing.
                fullText += "\n";
            }
        }
        
        // The text is assigned before the layout rebuild, so the rebuilt size reflects it.
        creditsText.text = fullText;
        
       // 计算 content 尺寸（滚动条驱动需要这些数据）
        var viewportHeight = scrollRect.viewport.rect.height;
        
        // 添加顶部和底部 padding（VerticalLayoutGroup 创建）
        var layoutGroup = contentRect.GetComponent<VerticalLayoutGroup>();
        if (layoutGroup != null)
        {
            // With one viewport of top padding, the text starts just below the visible area at
            // position 1. The matching bottom padding lets the last line scroll fully out at
            // position 0.
            layoutGroup.padding.top = Mathf.RoundToInt(viewportHeight);
            layoutGroup.padding.bottom = Mathf.RoundToInt(viewportHeight);
        }
        
        // 强制更新布局
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
        // Rebuilding the layout and updating canvases here means contentRect.rect.height already
        // includes the new text and padding in this frame.
        Canvas.ForceUpdateCanvases();
        
        // 设置起始位置：滚动条在顶部
        scrollRect.normalizedPosition = new Vector2(0f, 1f);
    }
    
    /// <summary>
    /// 滚动条驱动 + DOTween SetUpdate（不受 timeScale 影响）
    /// </summary>
    private IEnumerator ScrollCreditsRoutine()
    {
        // This is set before the length check, so during the short-content wait a press only
        // toggles the fast flag, because no tween exists yet.
        isScrolling = true;
        
        // 计算滚动距离（精确像素级，基于 Content 的 RectTransform）
        float contentHeight = contentRect.rect.height;
        float viewportHeight = scrollRect.viewport.rect.height;
        // Example: content 5160 px and viewport 1080 px give 4080 px of travel.
        float scrollableHeight = contentHeight - viewportHeight;
        
        // 如果内容不需要滚动（不够长），直接跳过
        if (scrollableHeight <= 0)
        {
            // The wait is in real time, like the tween, so a zero timeScale does not stall it.
            yield return new WaitForSecondsRealtime(0.5f);
            FadeOutAndFinish();
            yield break;
        }
        
        // Example: 4080 px at a normal speed of 60 px/s gives 68 s.
        float scrollDuration = CalculateScrollDuration(scrollableHeight);
        
        // DOTween 驱动滚动条：
        // - Linear 让速度保持恒定
        // - SetUpdate(true) 让动画不受 Time.timeScale 影响
        scrollTween = DOTween.To(
            () => scrollRect.verticalNormalizedPosition,
            x => scrollRect.verticalNormalizedPosition = x,
            0f,
            scrollDuration
        )
        .SetEase(Ease.Linear)
        .SetUpdate(true)
        .OnComplete(() => FadeOutAndFinish());
        
        // The coroutine ends here, and the tween's OnComplete carries out the finish.
        yield return null;
    }
    
    /// <summary>
    /// 计算滚动时长（速度基于像素，保证速度常数）
    /// Content 高度 = vertical padding + sections 总高度
    /// 总距离 = Content高度 - Viewport高度
    /// </summary>
    private float CalculateScrollDuration(float scrollableHeight)
    {
        // The speed is in pixels per second because it divides a pixel distance to give seconds.
        return scrollableHeight / creditsData.normalScrollSpeed;
    }
    
    /// <summary>
    /// 开始快速滚动（加速，类似原神）
    /// </summary>
    private void StartFastScroll()
    {
        // The flag is set even when no tween exists, so Update does not retry this call every
        // frame.
        isFastScrolling = true;
        
        // 重新计算 duration（保持速度常数）
        if (scrollTween != null && scrollTween.IsActive())
        {
            // Because the tween runs toward 0, the current normalized value is the remaining
            // fraction. Example: 0.5 × 4080 px = 2040 px, which at 300 px/s takes 6.8 s.
            float currentY = scrollRect.verticalNormalizedPosition - 0f;
            float contentHeight = contentRect.rect.height;
            float viewportHeight = scrollRect.viewport.rect.height;
            float scrollableHeight = contentHeight - viewportHeight;
            float remainingDuration = currentY * scrollableHeight / creditsData.fastScrollSpeed;
            
            // Killing without completing does not fire OnComplete, and the new tween starts from
            // the current position through its getter.
            scrollTween.Kill();
            scrollTween = DOTween.To(
                () => scrollRect.verticalNormalizedPosition,
                x => scrollRect.verticalNormalizedPosition = x,
                0f,
                remainingDuration
            )
            .SetEase(Ease.Linear)
            .SetUpdate(true)
            .OnComplete(() => FadeOutAndFinish());
        }
    }
    
    /// <summary>
    /// 停止快速滚动（恢复正常速度）
    /// </summary>
    private void StopFastScroll()
    {
        // Clearing the flag lets the next press start fast scrolling again.
        isFastScrolling = false;
        
        // 重新计算 duration（保持速度常数）
        if (scrollTween != null && scrollTween.IsActive())
        {
            float currentY = scrollRect.verticalNormalizedPosition - 0f;
            float contentHeight = contentRect.rect.height;
            float viewportHeight = scrollRect.viewport.rect.height;
            float scrollableHeight = contentHeight - viewportHeight;
            // Example: 2040 px remaining at 60 px/s takes 34 s.
            float remainingDuration = currentY * scrollableHeight / creditsData.normalScrollSpeed;
            
            // The old tween is killed so two tweens never write the position at once.
            scrollTween.Kill();
            scrollTween = DOTween.To(
                () => scrollRect.verticalNormalizedPosition,
                x => scrollRect.verticalNormalizedPosition = x,
                0f,
                remainingDuration
            )
            .SetEase(Ease.Linear)
            .SetUpdate(true)
            .OnComplete(() => FadeOutAndFinish());
        }
    }
    
    /// <summary>
    /// 滚动完成，卸载制作人员名单场景
    /// </summary>
    private void FadeOutAndFinish()
    {
        // Clearing this stops Update from rebuilding tweens after the credits end.
        isScrolling = false;
        // The unload itself is handled by whatever listens to this event.
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.Credit);
    }
    
    void OnDestroy()
    {
        if (scrollTween != null)
        {
            // Killing the tween stops its unscaled updates from reaching the setter and the
            // completion callback after this object is destroyed.
            scrollTween.Kill();
        }
    }
}
