/*
 * A UI button for one InteractionPoint: Initialize binds the point, copies its name and icon and
 * plays a scale-and-fade entrance, and Hide plays the reverse exit before a callback. Pointer
 * enter and exit fade a highlight image and scale the button; pointer down, or TriggerInteraction,
 * flashes a press image, plays a click sound, starts a short cooldown and forwards to the point. A
 * click is accepted only when no entrance or exit is running, the cooldown is over, the point
 * allows interaction and the canvas group is interactable. Every tween and the cooldown timer use
 * SetUpdate(true), so they ignore Time.timeScale and still run while the game is paused.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

/// <summary>
/// 交互标签按钮
/// 对应一个交互选项的可视化按钮
/// 负责处理DOTween动画和交互反馈
/// </summary>
public class InteractionTabButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [Header("UI引用")]
    [SerializeField] private Image imageIcon;
    [SerializeField] private Image imageNormal;
    [SerializeField] private Image imageHighlight;
    [SerializeField] private Image imagePress;
    [SerializeField] private TMP_Text interactionNameText;
    [SerializeField] private CanvasGroup canvasGroup;
    
    [Header("动画设置")]
    [SerializeField] private float pressDuration = 0.2f;
    [SerializeField] private float appearDuration = 0.25f;
    [SerializeField] private float disappearDuration = 0.15f;
    [SerializeField] private float highlightDuration = 0.15f;
    /// <summary>
    /// Scale reached while hovered; leaving the button scales it back to 1.
    /// </summary>
    [SerializeField] private float scaleAmount = 1.05f;
    [SerializeField] private Ease pressEase = Ease.OutQuad;
    [SerializeField] private Ease appearEase = Ease.OutBack;
    [SerializeField] private Ease disappearEase = Ease.InBack;
    [SerializeField] private Ease highlightEase = Ease.OutQuad;
    
    [Header("音效设置")]
    [SerializeField] private AudioClip clickSoundClip;
    
    private InteractionPoint linkedInteractionPoint;
    private bool isHighlighted = false;
    /// <summary>
    /// True from the start of an entrance or exit until its OnComplete; while set, CanInteract is
    /// false and UpdateInteractableState leaves canvasGroup.interactable alone.
    /// </summary>
    private bool isAnimating = false;
    /// <summary>
    /// Set by each accepted click and cleared after
    /// Settings.InteractionButton.clickCooldownDuration seconds of unscaled time.
    /// </summary>
    private bool isInClickCooldown = false;
    private RectTransform rectTransform;
    /// <summary>
    /// Handles are kept so that each new animation can kill the previous one of its kind before it
    /// starts.
    /// </summary>
    private Sequence appearSequence;
    private Sequence disappearSequence;
    private Sequence pressSequence;
    private Tweener highlightTween;
    private Tweener scaleTween;
    
    /// <summary>
    /// The button starts hidden: highlight and press images are transparent, group alpha is 0 and
    /// scale is 0, so nothing shows until Initialize plays the entrance.
    /// </summary>
    private void Awake()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        rectTransform = GetComponent<RectTransform>();
        
        SetHighlightAlpha(0f);
        SetPressAlpha(0f);
        
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }
        
        if (rectTransform != null)
        {
            rectTransform.localScale = Vector3.zero;
        }
    }
    
    /// <summary>
    /// 初始化交互标签按钮
    /// </summary>
    /// <param name="interactionPoint">关联的交互点</param>
    public void Initialize(InteractionPoint interactionPoint)
    {
        linkedInteractionPoint = interactionPoint;
        
        if (interactionPoint != null)
        {
            if (interactionNameText != null)
            {
                interactionNameText.text = interactionPoint.InteractionName;
            }
            
            if (interactionPoint.InteractionData != null && imageIcon != null)
            {
                imageIcon.sprite = interactionPoint.InteractionData.iconSprite;
            }
            
            // This sets alpha to 1 or 0.4, but PlayAppearAnimation then resets alpha to 0 and
            // fades back to the same target.
            UpdateInteractableState(interactionPoint.CanInteract);
        }
        
        // Runs even when interactionPoint is null. PlayAppearAnimation then fades to the
        // disabled look.
        PlayAppearAnimation();
    }
    
    /// <summary>
    /// 隐藏按钮
    /// </summary>
    public void Hide(System.Action onComplete = null)
    {
        PlayDisappearAnimation(onComplete);
    }
    
    /// <summary>
    /// 获取关联的交互点
    /// </summary>
    public InteractionPoint GetLinkedPoint()
    {
        return linkedInteractionPoint;
    }
    
    /// <summary>
    /// 更新交互状态
    /// </summary>
    /// <param name="canInteract">是否可交互</param>
    public void UpdateInteractableState(bool canInteract)
    {
        if (canvasGroup != null)
        {
            // During an entrance or exit only alpha changes here; the entrance's OnComplete later
            // sets interactable from the point's own CanInteract, not from this argument.
            if (!isAnimating)
            {
                canvasGroup.interactable = canInteract;
            }
            // A disabled button shows at 40% opacity, the same value the entrance fades to for a
            // blocked point.
            canvasGroup.alpha = canInteract ? 1f : 0.4f;
        }
    }
    
    /// <summary>
    /// 鼠标进入事件
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // The hover highlight appears only when a click would be accepted.
        if (!CanInteract()) return;
        
        isHighlighted = true;
        PlayHighlightAnimation(true);
    }
    
    /// <summary>
    /// 鼠标离开事件
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving always removes the highlight, even if the button became uninteractable while it
        // was hovered.
        isHighlighted = false;
        PlayHighlightAnimation(false);
    }
    
    /// <summary>
    /// 鼠标按下事件
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!CanInteract()) return;
        
        TriggerInteraction();
    }
    
    /// <summary>
    /// 触发交互
    /// </summary>
    public void TriggerInteraction()
    {
        // Checked again because TriggerInteraction is public and can be called without a pointer
        // event.
        if (!CanInteract()) return;
        
        PlayPressAnimation();
        AudioManager.Instance?.PlaySoundByClip(clickSoundClip);
        
        // The cooldown starts before the point is triggered, so a repeated or re-entrant trigger
        // during the point's handling is refused.
        StartClickCooldown();
        
        linkedInteractionPoint?.TriggerInteraction();
    }
    
    /// <summary>
    /// 启动点击冷却
    /// </summary>
    private void StartClickCooldown()
    {
        isInClickCooldown = true;
        
        // The delayed call is not stored, so KillAllTweens leaves it running and the flag clears
        // on schedule; the true argument makes its delay ignore time scale.
        DOVirtual.DelayedCall(Settings.InteractionButton.clickCooldownDuration, () =>
        {
            isInClickCooldown = false;
        }, true).SetUpdate(true);
    }
    
    /// <summary>
    /// 播放按压动画
    /// </summary>
    private void PlayPressAnimation()
    {
        // Restarts the flash from the current alpha instead of running two flashes at once.
        KillTween(ref pressSequence);
        
        pressSequence = DOTween.Sequence().SetUpdate(true);
        // With the default pressDuration of 0.2 s, the fade-in takes 0.06 s and the fade-out takes
        // 0.14 s.
        pressSequence.Append(imagePress.DOFade(1f, pressDuration * 0.3f).SetEase(pressEase));
        pressSequence.Append(imagePress.DOFade(0f, pressDuration * 0.7f).SetEase(pressEase));
    }
    
    /// <summary>
    /// 播放入场动画
    /// </summary>
    private void PlayAppearAnimation()
    {
        // Without a canvas group or RectTransform nothing animates and isAnimating stays false.
        if (canvasGroup == null || rectTransform == null) return;
        
        // Kills every tween, hover ones included, so the entrance alone drives scale and alpha;
        // Kill(false) skips OnComplete, so an exit cut short here never invokes its Hide callback.
        KillAllTweens();
        
        isAnimating = true;
        
        if (canvasGroup != null)
        {
            canvasGroup.interactable = false;
        }
        
        canvasGroup.alpha = 0f;
        // Starts from 0.8 rather than Awake's zero, so the OutBack ease overshoots slightly past 1
        // and then settles.
        rectTransform.localScale = Vector3.one * 0.8f;
        
        appearSequence = DOTween.Sequence().SetUpdate(true);
        
        appearSequence.Append(rectTransform.DOScale(Vector3.one, appearDuration).SetEase(appearEase));
        // Fades to 1 for an interactable point, or to 0.4 when the point is missing or blocked.
        appearSequence.Join(canvasGroup.DOFade((linkedInteractionPoint != null && linkedInteractionPoint.CanInteract) ? 1f : 0.4f, appearDuration));
        
        appearSequence.OnComplete(() =>
        {
            isAnimating = false;
            
            // With no linked point, interactable stays false after the entrance.
            if (canvasGroup != null && linkedInteractionPoint != null)
            {
                canvasGroup.interactable = linkedInteractionPoint.CanInteract;
            }
        });
    }
    
    /// <summary>
    /// 播放离场动画
    /// </summary>
    private void PlayDisappearAnimation(System.Action onComplete = null)
    {
        // The callback still runs when the exit cannot animate, so callers of Hide receive it in
        // that case too.
        if (canvasGroup == null || rectTransform == null)
        {
            onComplete?.Invoke();
            return;
        }
        
        KillAllTweens();
        
        isAnimating = true;
        
        if (canvasGroup != null)
        {
            canvasGroup.interactable = false;
        }
        
        disappearSequence = DOTween.Sequence().SetUpdate(true);
        
        disappearSequence.Append(rectTransform.DOScale(Vector3.one * 0.8f, disappearDuration).SetEase(disappearEase));
        disappearSequence.Join(canvasGroup.DOFade(0f, disappearDuration));
        
        disappearSequence.OnComplete(() =>
        {
            isAnimating = false;
            onComplete?.Invoke();
        });
    }
    
    /// <summary>
    /// 播放高亮动画
    /// </summary>
    private void PlayHighlightAnimation(bool highlight)
    {
        // Without a highlight image, neither the fade nor the hover scale plays.
        if (imageHighlight == null) return;
        
        // Killing the running fade and scale lets a quick enter then exit reverse from the current
        // values instead of jumping.
        KillTween(ref highlightTween);
        KillTween(ref scaleTween);
        
        float targetAlpha = highlight ? 1f : 0f;
        highlightTween = imageHighlight.DOFade(targetAlpha, highlightDuration)
                                    .SetEase(highlightEase)
                                    .SetUpdate(true);
        
        if (rectTransform != null)
        {
            float targetScale = highlight ? scaleAmount : 1f;
            scaleTween = rectTransform.DOScale(targetScale, highlightDuration)
                                   .SetEase(highlightEase)
                                   .SetUpdate(true);
        }
    }
    
    /// <summary>
    /// 设置高亮Alpha
    /// </summary>
    private void SetHighlightAlpha(float alpha)
    {
        if (imageHighlight != null)
        {
            Color color = imageHighlight.color;
            color.a = alpha;
            imageHighlight.color = color;
        }
    }
    
    /// <summary>
    /// 设置按压Alpha
    /// </summary>
    private void SetPressAlpha(float alpha)
    {
        if (imagePress != null)
        {
            Color color = imagePress.color;
            color.a = alpha;
            imagePress.color = color;
        }
    }
    
    /// <summary>
    /// 检查是否可以交互
    /// </summary>
    private bool CanInteract()
    {
        return !isAnimating && 
               !isInClickCooldown && 
               linkedInteractionPoint != null && 
               linkedInteractionPoint.CanInteract &&
               canvasGroup != null &&
               canvasGroup.interactable;
    }
    
    /// <summary>
    /// 杀死Tween
    /// </summary>
    private void KillTween(ref Tweener tween)
    {
        // Kill(false) stops the tween without jumping to its end value and skips OnComplete; the
        // field is cleared only when the tween was still active.
        if (tween != null && tween.IsActive())
        {
            tween.Kill(false);
            tween = null;
        }
    }
    
    /// <summary>
    /// 杀死序列
    /// </summary>
    private void KillTween(ref Sequence sequence)
    {
        if (sequence != null && sequence.IsActive())
        {
            sequence.Kill(false);
            sequence = null;
        }
    }
    
    /// <summary>
    /// 杀死所有动画
    /// </summary>
    private void KillAllTweens()
    {
        KillTween(ref appearSequence);
        KillTween(ref disappearSequence);
        KillTween(ref pressSequence);
        KillTween(ref highlightTween);
        KillTween(ref scaleTween);
    }
    
    /// <summary>
    /// After the stored tweens are killed, DOKill(true) finishes and kills any tweens still
    /// targeting these components, jumping them to their end values.
    /// </summary>
    private void OnDestroy()
    {
        KillAllTweens();
        
        if (canvasGroup != null)
        {
            canvasGroup.DOKill(true);
        }
        
        if (rectTransform != null)
        {
            rectTransform.DOKill(true);
        }
        
        if (imagePress != null)
        {
            imagePress.DOKill(true);
        }
        
        if (imageHighlight != null)
        {
            imageHighlight.DOKill(true);
        }
    }
}
