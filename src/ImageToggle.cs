/*
 * A tab button with four looks (locked, selected, highlighted and normal), produced by animating
 * the colour and alpha of a few optional Image children. Hover events and calls from the owner
 * only change flags, and every change goes through UpdateVisualState. That method stops the
 * running sequence and starts a new DOTween sequence for the state with the highest precedence. A
 * click does not select the button itself: it plays a sound and raises OnToggleClicked with the
 * index set in Initialize, and the owner replies by calling SetSelected. Initialize must be called
 * first, since it sets the index, the timing and the lock state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// 图片切换按钮
/// 通过仅改变图片逻辑来控制图片变换
/// 支持普通/高亮/已选中/锁定四种状态
/// </summary>
public class ImageToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("UI组件引用")]
    public Image background;                // 背景Image，根据状态变化颜色和透明度
    public Image imgOutline3;               // 轮廓Image，通过alpha控制显示/隐藏
    public Image iconImage;                 // 图标Image，根据状态变化颜色
    public Image lockIcon;                  // 锁图标，LOCK时显示
    /// <summary>
    /// Both activated and faded. It is activated before it fades in, and deactivated only when a
    /// fade-out completes.
    /// </summary>
    public Image lineImage;                 // 下方选中图片，仅SELECTED状态显示
    
    /// <summary>
    /// Stays 0 until Initialize sets it. It is the only value OnToggleClicked sends.
    /// </summary>
    private int toggleIndex;                // Toggle索引
    /// <summary>
    /// While false, hover, click and selection are all ignored.
    /// </summary>
    private bool isUnlocked = true;         // 是否解锁
    private bool isSelected;                // 是否选中
    private bool isHighlighted;             // 是否高亮
    /// <summary>
    /// These defaults apply only until Initialize overwrites them with the owner's values.
    /// </summary>
    private float transitionDuration = 0.2f; // Transition过渡持续时间
    private Ease transitionEase = Ease.OutQuad; // Transition过渡动画曲线
    
    // 普通状态 - Icon: RGBA(140, 140, 140, 255), Background: 透明, Outline alpha 0
    private readonly Color normalIconColor = new Color(0.54901963f, 0.54901963f, 0.54901963f, 1f);
    /// <summary>
    /// Only alpha is tweened for the background and outline, so their hue comes from each Image's
    /// own colour.
    /// </summary>
    private const float normalBackgroundAlpha = 0f;
    private const float normalOutlineAlpha = 0f;
    
    // 高亮状态 - Icon: RGBA(0, 0, 0, 255), Background: RGBA(255, 255, 255, 30), Outline alpha 0
    private readonly Color highlightedIconColor = new Color(0f, 0f, 0f, 1f);
    private const float highlightedBackgroundAlpha = 0.11764706f;
    private const float highlightedOutlineAlpha = 0f;
    
    // 选中状态 - Icon: RGBA(0, 0, 0, 255), Background: 白色, Outline alpha 1
    private readonly Color selectedIconColor = new Color(0f, 0f, 0f, 1f);
    private const float selectedBackgroundAlpha = 1f;
    private const float selectedOutlineAlpha = 1f;
    
    // 锁定状态 - Icon: RGBA(153, 153, 153, 255)
    private readonly Color lockedIconColor = new Color(0.6f, 0.6f, 0.6f, 1f);
    
    // LineImage
    private const float lineImageAlpha = 1f;
    
    /// <summary>
    /// Passed to AudioManager as is on every click of an unlocked toggle.
    /// </summary>
    [Header("音效设置")]
    [SerializeField] private AudioClip clickSoundClip; // 点击音效
    
    /// <summary>
    /// 当Toggle被点击时触发的事件
    /// </summary>
    public event System.Action<int> OnToggleClicked;
    
    /// <summary>
    /// 初始化Toggle
    /// </summary>
    /// <param name="index">Toggle索引</param>
    /// <param name="duration">Transition过渡持续时间</param>
    /// <param name="ease">Transition过渡动画曲线</param>
    /// <param name="unlocked">是否解锁</param>
    public void Initialize(int index, float duration, Ease ease, bool unlocked = true)
    {
        toggleIndex = index;
        transitionDuration = duration;
        transitionEase = ease;
        // Set before SetToNormalStateImmediate, which reads it to pick the icon colour.
        isUnlocked = unlocked;
        
        // 设置锁定图标
        if (lockIcon != null)
        {
            lockIcon.gameObject.SetActive(!isUnlocked);
        }
        
        // 初始化时隐藏LineImage，选中时会显示
        if (lineImage != null)
        {
            // Hidden at once, with no fade, so the toggle starts without the underline.
            lineImage.gameObject.SetActive(false);
        }
        
        // 设置为普通状态
        SetToNormalStateImmediate();
    }
    
    /// <summary>
    /// 设置选中状态
    /// </summary>
    /// <param name="selected">是否选中</param>
    public void SetSelected(bool selected)
    {
        // 如果标签页被锁定，不允许设置为选中状态
        if (!isUnlocked && selected)
        {
            // A locked toggle refuses selection and keeps its locked look.
            isSelected = false; // 保持未选中状态
        }
        else
        {
            isSelected = selected;
        }
        
        // This runs even when the flag did not change, which restarts the transition from the
        // current colours.
        UpdateVisualState();
    }
    
    /// <summary>
    /// 鼠标进入悬停
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // 如果标签页被锁定，不处理悬停状态
        if (!isUnlocked) return;
        
        // While locked, hover is ignored, so isHighlighted keeps the value it had when the toggle
        // was locked.
        isHighlighted = true;
        UpdateVisualState();
    }
    
    /// <summary>
    /// 鼠标离开悬停
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        // 如果标签页被锁定，不处理悬停状态
        if (!isUnlocked) return;
        
        isHighlighted = false;
        UpdateVisualState();
    }
    
    /// <summary>
    /// 鼠标点击
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // 如果标签页被锁定，不触发事件
        if (!isUnlocked) return;
        
        // 播放点击音效
        AudioManager.Instance?.PlaySoundByClip(clickSoundClip);
        
        // 触发点击事件
        OnToggleClicked?.Invoke(toggleIndex);
    }
    
    /// <summary>
    /// 设置解锁状态
    /// </summary>
    /// <param name="unlocked">是否解锁</param>
    public void SetUnlocked(bool unlocked)
    {
        isUnlocked = unlocked;
        
        // 设置锁定图标
        if (lockIcon != null)
        {
            lockIcon.gameObject.SetActive(!isUnlocked);
        }
        
        // 如果设置为锁定状态，取消选中状态
        if (!isUnlocked && isSelected)
        {
            // Locking clears the selection. After unlocking, the toggle shows the normal or
            // highlighted look until the owner calls SetSelected(true) again.
            isSelected = false;
        }
        
        UpdateVisualState();
    }
    
    /// <summary>
    /// 获取索引
    /// </summary>
    public int GetIndex()
    {
        return toggleIndex;
    }
    
    
    /// <summary>
    /// 更新视觉状态
    /// </summary>
    private void UpdateVisualState()
    {
        // 停止之前的动画
        DOTween.Kill(transform);
        
        // 根据当前Toggle的状态（选中/高亮）更新整个Toggle的颜色和透明度变换
        if (!isUnlocked)
        {
            // Locked beats selected, and selected beats hover. For example, a selected toggle
            // under the pointer still looks selected, and a hovered locked toggle looks locked.
            // Every transition sequence targets transform, so the Kill above stops a half-finished
            // transition, and the new one starts from the current colours.
            TransitionToLockedState();
        }
        else if (isSelected)
        {
            TransitionToSelectedState();
        }
        else if (isHighlighted)
        {
            TransitionToHighlightedState();
        }
        else
        {
            TransitionToNormalState();
        }
    }
    
    /// <summary>
    /// 立即设置为普通状态（无动画）
    /// </summary>
    private void SetToNormalStateImmediate()
    {
        // IconImage - RGBA(140, 140, 140, 255)
        if (iconImage != null)
        {
            // A toggle initialized as locked gets the locked icon colour straight away, not the
            // normal one.
            iconImage.color = isUnlocked ? normalIconColor : lockedIconColor;
        }
        
        // Background - 透明
        if (background != null)
        {
            // These zero-duration fades target the Images, not transform, so the Kill in
            // UpdateVisualState does not stop them.
            background.DOFade(normalBackgroundAlpha, 0f).SetUpdate(true);
        }
        
        // Outline - alpha 0
        if (imgOutline3 != null)
        {
            imgOutline3.DOFade(normalOutlineAlpha, 0f).SetUpdate(true);
        }
        
        if (lockIcon != null)
        {
            lockIcon.gameObject.SetActive(!isUnlocked);
        }
        
        // LineImage隐藏
        if (lineImage != null)
        {
            lineImage.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// 过渡到普通状态
    /// </summary>
    private void TransitionToNormalState()
    {
        // SetUpdate(true) runs the sequence on unscaled time, so transitions still play when
        // Time.timeScale is 0. SetTarget(transform) is what the Kill calls in UpdateVisualState
        // and OnDestroy rely on.
        var sequence = DOTween.Sequence().SetUpdate(true);
        sequence.SetTarget(transform);
        
        // Icon - RGBA(140, 140, 140, 255)
        if (iconImage != null)
        {
            // Joined tweens start together, so the whole transition lasts transitionDuration, 0.2
            // s by default.
            sequence.Join(iconImage.DOColor(normalIconColor, transitionDuration).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // Background - 透明
        if (background != null)
        {
            sequence.Join(background.DOFade(normalBackgroundAlpha, transitionDuration).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // Outline - alpha 0
        if (imgOutline3 != null)
        {
            sequence.Join(imgOutline3.DOFade(normalOutlineAlpha, transitionDuration).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // LineImage隐藏
        if (lineImage != null)
        {
            // The underline is deactivated only if this fade completes. If it is killed sooner,
            // the underline stays active at partial alpha until a later transition fades it again.
            sequence.Join(lineImage.DOFade(0f, transitionDuration).SetEase(transitionEase).OnComplete(() => {
                lineImage.gameObject.SetActive(false);
            })).SetUpdate(true);
        }
    }
    
    /// <summary>
    /// 过渡到高亮状态
    /// </summary>
    private void TransitionToHighlightedState()
    {
        var sequence = DOTween.Sequence().SetUpdate(true);
        sequence.SetTarget(transform);
        
        // Icon - RGBA(0, 0, 0, 255)
        if (iconImage != null)
        {
            sequence.Join(iconImage.DOColor(highlightedIconColor, transitionDuration).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // Background - RGBA(255, 255, 255, 30)
        if (background != null)
        {
            // Applied to alpha only, so the hover background is a faint tint of the Image's own
            // colour.
            sequence.Join(background.DOFade(highlightedBackgroundAlpha, transitionDuration).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // Outline - alpha 0
        if (imgOutline3 != null)
        {
            sequence.Join(imgOutline3.DOFade(highlightedOutlineAlpha, transitionDuration).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // LineImage隐藏
        if (lineImage != null)
        {
            sequence.Join(lineImage.DOFade(0f, transitionDuration).SetEase(transitionEase).OnComplete(() => {
                lineImage.gameObject.SetActive(false);
            })).SetUpdate(true);
        }
    }
    
    /// <summary>
    /// 过渡到选中状态
    /// </summary>
    private void TransitionToSelectedState()
    {
        var sequence = DOTween.Sequence().SetUpdate(true);
        sequence.SetTarget(transform);
        
        // Icon - RGBA(0, 0, 0, 255)
        if (iconImage != null)
        {
            sequence.Join(iconImage.DOColor(selectedIconColor, transitionDuration).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // Background - 白色
        if (background != null)
        {
            sequence.Join(background.DOFade(selectedBackgroundAlpha, transitionDuration).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // Outline - alpha 1
        if (imgOutline3 != null)
        {
            sequence.Join(imgOutline3.DOFade(selectedOutlineAlpha, transitionDuration).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // LineImage显示
        if (lineImage != null)
        {
            // Activated before the fade so the fade can be seen. It rises from whatever alpha it
            // has, which is 0 after a completed fade-out.
            lineImage.gameObject.SetActive(true);
            sequence.Join(lineImage.DOFade(lineImageAlpha, transitionDuration).SetEase(transitionEase)).SetUpdate(true);
        }
    }
    
    /// <summary>
    /// 过渡到锁定状态
    /// </summary>
    private void TransitionToLockedState()
    {
        var sequence = DOTween.Sequence().SetUpdate(true);
        sequence.SetTarget(transform);
        
        // Icon - RGBA(153, 153, 153, 255)
        if (iconImage != null)
        {
            // Lock transitions run at 0.6 of transitionDuration; with the default 0.2 s that is
            // 0.12 s.
            sequence.Join(iconImage.DOColor(lockedIconColor, transitionDuration * 0.6f).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // Background - 透明
        if (background != null)
        {
            // Reuses the normal alphas, so a locked toggle has a transparent background and no
            // outline.
            sequence.Join(background.DOFade(normalBackgroundAlpha, transitionDuration * 0.6f).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // Outline - alpha 0
        if (imgOutline3 != null)
        {
            sequence.Join(imgOutline3.DOFade(normalOutlineAlpha, transitionDuration * 0.6f).SetEase(transitionEase)).SetUpdate(true);
        }
        
        // 锁图标显示
        if (lockIcon != null)
        {
            // The lock icon is switched on at once rather than faded. SetUnlocked and Initialize
            // also toggle it directly.
            lockIcon.gameObject.SetActive(true);
        }
        
        // LineImage隐藏
        if (lineImage != null)
        {
            sequence.Join(lineImage.DOFade(0f, transitionDuration * 0.6f).SetEase(transitionEase).OnComplete(() => {
                lineImage.gameObject.SetActive(false);
            })).SetUpdate(true);
        }
    }
    
    /// <summary>
    /// 清理资源
    /// </summary>
    private void OnDestroy()
    {
        // 停止尚未完成的动画
        DOTween.Kill(transform);
    }
}
