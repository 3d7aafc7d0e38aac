/*
 * Drives one difficulty button in a selection row. It keeps selected, hovered, locked and
 * force-unlocked flags and turns them into tweens for text colour, background alpha, outline alpha
 * and the lock icon. The owning DifficultySelectionSystem sets it up through Initialize and later
 * pushes state through SetSelected, SetUnlocked and SetForceUnlocked, while pointer events feed
 * hover and clicks back in. Every state change ends in UpdateVisualState, which kills the running
 * sequence and starts a new one; all sequences target the transform and run on unscaled time.
 * Clicking a locked button five times in quick succession shakes it on each click and then opens a
 * confirmation popup that can force-unlock it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 难度选择Toggle组件
/// 实现IPointerEnterHandler、IPointerExitHandler、IPointerClickHandler接口
/// 专注于视觉状态控制：背景透明度、罗马数字颜色、描边颜色、锁定状态
/// 支持锁定难度的强制解锁功能
/// </summary>
public class DifficultyToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("UI 引用")]
    public Image background; // 4:3底图，仅控制Alpha值
    public Image imgOutline3; // 选中描边，仅控制Alpha值
    public TMP_Text tmpDifficulty; // 罗马数字
    public Image lockIcon; // 锁图标

    [Header("音效设置")]
    [SerializeField] private AudioClip clickSoundClip; // 点击音效
    [SerializeField] private AudioClip lockedClickSoundClip; // 锁定难度点击音效

    /// <summary>
    /// Set by Initialize and handed back to the parent system on click and on force unlock; the
    /// range is not checked here.
    /// </summary>
    private int difficultyIndex; // 难度索引 0-5
    private bool isSelected; // 当前选中状态
    private bool isHighlighted; // 当前高亮状态（鼠标悬停）
    /// <summary>
    /// Lets a locked difficulty behave as unlocked for hover, click and selection; it outranks
    /// every other flag in UpdateVisualState and is cleared by a real unlock.
    /// </summary>
    private bool isForceUnlocked; // 是否被强制解锁
    private DifficultySelectionSystem parentSystem;

    // 连续点击计数器
    private int consecutiveClickCount;
    /// <summary>
    /// Compared against Time.unscaledTime, so the click window keeps running while the game is
    /// paused with timeScale 0.
    /// </summary>
    private float lastClickTime;
    /// <summary>
    /// The window applies to the gap between consecutive clicks, not to the whole run: clicks at 0,
    /// 1.4, 2.8, 4.2 and 5.6 seconds still count to five.
    /// </summary>
    private const float clickTimeWindow = 1.5f; // 连续点击的时间窗口
    private const int requiredClicks = 5; // 需要连续点击的次数

    // = 更新后的透明度值 =
    private const float normalBackgroundAlpha = 0f; // 常态：完全透明
    /// <summary>
    /// 30/255 is about 0.118 alpha, a faint tint behind the numeral.
    /// </summary>
    private const float highlightedBackgroundAlpha = 30f/255f; // 悬停：30 RGB的alpha值
    private const float selectedBackgroundAlpha = 1f; // 选中：100%不透明

    private const float normalOutlineAlpha = 0f; // 常态：无描边
    private const float highlightedOutlineAlpha = 0f; // 悬停：无描边
    private const float selectedOutlineAlpha = 1f; // 选中：描边100%不透明

    // = 锁定状态相关常量 =
    private const float forceUnlockedLockAlpha = 0.3f; // 强制解锁后锁图标alpha

    // 状态控制
    private bool isUnlocked = true;
    /// <summary>
    /// Both defaults are replaced by the values passed to Initialize.
    /// </summary>
    private float transitionDuration = 0.2f; // 默认过渡时间
    private Ease transitionEase = Ease.OutQuad; // 默认缓动类型

    // = 4个固定视觉状态 =

    // 字体颜色状态 (#8c8c8c)
    private readonly Color normalTextColor = new Color(140f/255f, 140f/255f, 140f/255f, 1f);      // #8c8c8c (常态灰)
    
    // 悬停状态 (#000000)
    private readonly Color highlightedTextColor = new Color(0f, 0f, 0f, 1f);   // #000000 (纯黑)
    
    // 选中状态 (#000000)
    private readonly Color selectedTextColor = new Color(0f, 0f, 0f, 1f);      // #000000 (纯黑)
    
    // 锁定状态 (#999999)
    private readonly Color lockedTextColor = new Color(0.6f, 0.6f, 0.6f, 1f);       // #999999 (锁定灰)
    
    // 强制解锁状态 (深红)
    private readonly Color forceUnlockedTextColor = new Color(0.8f, 0.1f, 0.1f, 1f);    // #cc1a1a (深红)

    /// <summary>
    /// 初始化难度Toggle
    /// </summary>
    /// <param name="index">难度索引 0-5</param>
    /// <param name="romanNumeral">罗马数字文本</param>
    /// <param name="system">父系统引用</param>
    /// <param name="duration">过渡动画持续时间</param>
    /// <param name="ease">过渡动画缓动类型</param>
    /// <param name="unlocked">是否解锁(默认为true)</param>
    public void Initialize(int index, string romanNumeral, DifficultySelectionSystem system, float duration, Ease ease, bool unlocked = true)
    {
        difficultyIndex = index;
        parentSystem = system;
        transitionDuration = duration;
        transitionEase = ease;
        isUnlocked = unlocked;
        // Each call clears the force unlock, so after re-initialising, a force unlock has to be
        // pushed again through SetForceUnlocked.
        isForceUnlocked = false;

        // 重置连续点击计数
        consecutiveClickCount = 0;

        // 设置罗马数字
        if (tmpDifficulty != null)
        {
            tmpDifficulty.text = romanNumeral;
        }

        // 设置锁定图标
        if (lockIcon != null)
        {
            lockIcon.gameObject.SetActive(!isUnlocked);
        }

        // 设置初始状态
        SetToNormalStateImmediate();
    }

    /// <summary>
    /// 设置选中状态
    /// </summary>
    /// <param name="selected">是否选中</param>
    public void SetSelected(bool selected)
    {
        // 如果尝试设置一个锁定且未被强制解锁的难度为选中，则忽略
        if (!isUnlocked && !isForceUnlocked && selected)
        {
            // A locked button that is not force-unlocked can never be selected, so a request to
            // select it is stored as false instead.
            isSelected = false;
        }
        else
        {
            isSelected = selected;
        }

        UpdateVisualState();
    }

    /// <summary>
    /// 鼠标悬停进入
    /// </summary>
    /// <param name="eventData">事件数据</param>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // 如果锁定且未被强制解锁，不响应悬停
        if (!isUnlocked && !isForceUnlocked) return;

        // Ignored while locked, so hovering a locked button neither tints it nor changes
        // isHighlighted.
        isHighlighted = true;
        UpdateVisualState();
    }

    /// <summary>
    /// 鼠标悬停离开
    /// </summary>
    /// <param name="eventData">事件数据</param>
    public void OnPointerExit(PointerEventData eventData)
    {
        // 如果锁定且未被强制解锁，不响应悬停
        if (!isUnlocked && !isForceUnlocked) return;

        // Leaving clears the hover even if the button is selected; the selected look still wins in
        // UpdateVisualState.
        isHighlighted = false;
        UpdateVisualState();
    }

    /// <summary>
    /// 鼠标点击
    /// </summary>
    /// <param name="eventData">事件数据</param>
    public void OnPointerClick(PointerEventData eventData)
    {
        // 检查父系统是否存在
        if (parentSystem == null)
            return;

        // 如果锁定且未被强制解锁
        if (!isUnlocked && !isForceUnlocked)
        {
            // Locked clicks never reach the parent system; they only count toward the force-unlock
            // prompt.
            HandleLockedClick();
            return;
        }

        // 正常解锁状态的点击处理
        AudioManager.Instance?.PlaySoundByClip(clickSoundClip);
        // Without a parent set by Initialize, clicks are ignored entirely, including the
        // locked-click count. The toggle does not mark itself selected here; its selected look
        // changes only when SetSelected is called on it.
        parentSystem.SelectDifficulty(difficultyIndex);
    }

    /// <summary>
    /// 处理锁定难度的连续点击
    /// </summary>
    private void HandleLockedClick()
    {
        // 检查是否超时，如果超时则重置计数
        float currentTime = Time.unscaledTime;
        // A gap longer than 1.5 seconds since the previous locked click starts a new run, so the
        // first click after a long pause counts as 1.
        if (currentTime - lastClickTime > clickTimeWindow)
        {
            consecutiveClickCount = 0;
        }

        lastClickTime = currentTime;
        consecutiveClickCount++;

        // 播放锁定点击音效
        if (lockedClickSoundClip != null)
        {
            AudioManager.Instance?.PlaySoundByClip(lockedClickSoundClip);
        }

        // 播放抖动动画
        PlayShakeAnimation();

        Debug.Log($"[DifficultyToggle] 锁定难度被点击 {consecutiveClickCount}/{requiredClicks}");

        // 检查是否达到指定次数
        if (consecutiveClickCount >= requiredClicks)
        {
            // The counter resets before the popup opens, so cancelling the popup, or having no
            // popup manager, means another five clicks are needed.
            consecutiveClickCount = 0; // 重置计数
            ShowForceUnlockConfirmation();
        }
    }

    /// <summary>
    /// 播放抖动动画提示
    /// </summary>
    private void PlayShakeAnimation()
    {
        // 完成并杀死当前可能存在的动画
        transform.DOKill(true);

        // 创建抖动动画
        Sequence shakeSequence = DOTween.Sequence();
        // Targeting the transform lets the transform.DOKill calls in UpdateVisualState,
        // PlayShakeAnimation and OnDestroy reach this sequence. The earlier DOKill(true) completes
        // rather than stops running tweens, so a state transition or a previous shake jumps to its
        // end values before this shake starts.
        shakeSequence.SetTarget(transform);
        shakeSequence.SetUpdate(true); // 使用Unscaled Time，不受Time.timeScale影响

        // 抖动参数
        float shakeAmount = 8f; // 抖动幅度
        float shakeDuration = 0.05f; // 单次抖动时长

        // Targets are absolute local X positions: 8, -8, 4, -4 and finally 0. That is five steps
        // of 0.05 seconds, 0.25 seconds in total, and the button ends at local X 0.
        shakeSequence.Append(transform.DOLocalMoveX(shakeAmount, shakeDuration).SetEase(DG.Tweening.Ease.OutQuad));
        shakeSequence.Append(transform.DOLocalMoveX(-shakeAmount, shakeDuration).SetEase(DG.Tweening.Ease.InOutQuad));
        shakeSequence.Append(transform.DOLocalMoveX(shakeAmount * 0.5f, shakeDuration).SetEase(DG.Tweening.Ease.InOutQuad));
        shakeSequence.Append(transform.DOLocalMoveX(-shakeAmount * 0.5f, shakeDuration).SetEase(DG.Tweening.Ease.InOutQuad));
        shakeSequence.Append(transform.DOLocalMoveX(0, shakeDuration).SetEase(DG.Tweening.Ease.InQuad));
    }

    /// <summary>
    /// 显示强制解锁确认弹窗
    /// </summary>
    private void ShowForceUnlockConfirmation()
    {
        // Only a confirm callback is passed, so cancelling leaves the toggle locked; when no popup
        // manager exists, the prompt is skipped without notice.
        var popupManager = Singleton<SystemPopupManager>.Instance;
        if (popupManager != null)
        {
            // 创建带红色警告文本的确认弹窗
            popupManager.ShowConfirmPopup(
                "<color=red><b>严重警告：此难度远超您当前的推荐等级！\n强制开启将导致游戏体验极度困难，有可能无法通关！</b></color>您确定要开启极度困难模式吗？",
                () => OnForceUnlockConfirmed(),
                "极度困难模式",
                "确认开启",
                "取消"
            );
        }
    }

    /// <summary>
    /// 强制解锁确认回调
    /// </summary>
    private void OnForceUnlockConfirmed()
    {
        // The flag is set before the parent is told and before the redraw, so UpdateVisualState
        // takes the force-unlocked branch.
        isForceUnlocked = true;

        // 如果有父系统，通知强制解锁状态变更
        if (parentSystem != null)
        {
            // Passes this toggle's index so the parent can record the force unlock.
            parentSystem.SetDifficultyForceUnlocked(difficultyIndex, true);
        }

        UpdateVisualState();
        Debug.Log($"[DifficultyToggle] 难度 {difficultyIndex} 已强制解锁");
    }

    /// <summary>
    /// 设置解锁状态
    /// </summary>
    /// <param name="unlocked">是否解锁</param>
    public void SetUnlocked(bool unlocked)
    {
        // A real unlock clears the force unlock, since the difficulty no longer needs it; locking
        // leaves any force unlock in place.
        isUnlocked = unlocked;

        // 如果改为解锁状态，重置强制解锁标志
        if (unlocked)
        {
            isForceUnlocked = false;
        }

        // 更新锁定图标显示
        if (lockIcon != null)
        {
            // Shown only when locked without force unlock; the force-unlocked transition turns it
            // back on at reduced alpha.
            lockIcon.gameObject.SetActive(!isUnlocked && !isForceUnlocked);
        }

        // 如果设为锁定且当前被选中（且不是强制解锁），则取消选中
        if (!isUnlocked && !isForceUnlocked && isSelected)
        {
            // Drops the selection so a newly locked difficulty cannot stay chosen, matching the
            // rule in SetSelected.
            isSelected = false;
        }

        UpdateVisualState();
    }

    /// <summary>
    /// 设置强制解锁状态
    /// </summary>
    /// <param name="forceUnlocked">是否强制解锁</param>
    public void SetForceUnlocked(bool forceUnlocked)
    {
        // No lock or selection checks run here; the next redraw decides the look from all flags
        // together.
        isForceUnlocked = forceUnlocked;
        UpdateVisualState();
    }

    /// <summary>
    /// 使用 DOTween 平滑更新视觉状态
    /// </summary>
    private void UpdateVisualState()
    {
        // 杀死旧的状态动画 - 使用实例方法确保杀死正确对象的动画
        transform.DOKill(false);

        // 强制解锁状态优先级最高
        if (isForceUnlocked)
        {
            // The kill just before stops, without completing, any sequence on the transform, so
            // the new state starts from whatever values the old tween reached. The order of checks
            // sets the priority: force unlocked, then locked, then selected, then hovered, then
            // normal.
            TransitionToForceUnlockedState();
            return;
        }

        // Locked buttons ignore isSelected and isHighlighted entirely.
        if (!isUnlocked)
        {
            // 锁定状态的过渡
            TransitionToLockedState();
            return;
        }

        if (isSelected)
        {
            // 选中状态的过渡
            TransitionToSelectedState();
        }
        else if (isHighlighted)
        {
            // 高亮状态的过渡
            TransitionToHighlightedState();
        }
        else
        {
            // 常态状态的过渡
            TransitionToNormalState();
        }
    }

    /// <summary>
    /// 立即设置为常态（初始化时使用）
    /// </summary>
    private void SetToNormalStateImmediate()
    {
        // 设置文字颜色
        if (tmpDifficulty != null)
        {
            // Text colour follows the same priority as UpdateVisualState, but background and
            // outline are cleared whatever the selection.
            if (isForceUnlocked)
            {
                tmpDifficulty.color = forceUnlockedTextColor;
            }
            else if (!isUnlocked)
            {
                tmpDifficulty.color = lockedTextColor;
            }
            else
            {
                tmpDifficulty.color = normalTextColor;
            }
        }

        // 设置背景透明度为完全透明
        if (background != null)
        {
            // A zero-duration fade on unscaled time applies the alpha with no visible transition;
            // this tween targets the image, not the transform.
            background.DOFade(normalBackgroundAlpha, 0).SetUpdate(true);
        }

        // 设置描边透明度为完全透明
        if (imgOutline3 != null)
        {
            imgOutline3.DOFade(normalOutlineAlpha, 0).SetUpdate(true);
        }

        // 设置锁图标
        if (lockIcon != null)
        {
            lockIcon.gameObject.SetActive(!isUnlocked && !isForceUnlocked);
            if (isForceUnlocked && lockIcon.gameObject.activeSelf)
            {
                Color lockColor = lockIcon.color;
                lockColor.a = forceUnlockedLockAlpha;
                lockIcon.color = lockColor;
            }
        }
    }
    
    /// <summary>
    /// 过渡到常态状态
    /// </summary>
    private void TransitionToNormalState()
    {
        // Each transition builds a parallel sequence: Join makes all tweens start together, and
        // SetUpdate(true) runs them on unscaled time so they animate while paused.
        Sequence seq = DOTween.Sequence();
        seq.SetTarget(transform);
        seq.SetUpdate(true);

        // 文字颜色过渡 - 强制解锁状态优先显示红色
        if (tmpDifficulty != null)
        {
            Color targetTextColor = isForceUnlocked ? forceUnlockedTextColor : normalTextColor;
            seq.Join(tmpDifficulty.DOColor(targetTextColor, transitionDuration)
                .SetEase(transitionEase));
        }

        // 背景透明度过渡 - 平滑过渡到完全透明
        if (background != null)
        {
            seq.Join(background.DOFade(normalBackgroundAlpha, transitionDuration)
                .SetEase(transitionEase));
        }

        // 描边透明度过渡 - 平滑过渡到完全透明
        if (imgOutline3 != null)
        {
            seq.Join(imgOutline3.DOFade(normalOutlineAlpha, transitionDuration)
                .SetEase(transitionEase));
        }
    }

    /// <summary>
    /// 过渡到高亮状态
    /// </summary>
    private void TransitionToHighlightedState()
    {
        Sequence seq = DOTween.Sequence();
        seq.SetTarget(transform);
        seq.SetUpdate(true);

        // 文字颜色过渡 - 强制解锁状态优先显示红色
        if (tmpDifficulty != null)
        {
            Color targetTextColor = isForceUnlocked ? forceUnlockedTextColor : highlightedTextColor;
            seq.Join(tmpDifficulty.DOColor(targetTextColor, transitionDuration)
                .SetEase(transitionEase));
        }

        // 背景透明度过渡 - 平滑过渡到30 RGB的alpha值
        if (background != null)
        {
            // Fades from whatever alpha the killed sequence left, so moving from selected to
            // hovered dims the background from 1 down to about 0.118.
            seq.Join(background.DOFade(highlightedBackgroundAlpha, transitionDuration)
                .SetEase(transitionEase));
        }

        // 描边透明度过渡 - 保持完全透明
        if (imgOutline3 != null)
        {
            seq.Join(imgOutline3.DOFade(highlightedOutlineAlpha, transitionDuration)
                .SetEase(transitionEase));
        }
    }

    /// <summary>
    /// 过渡到选中状态
    /// </summary>
    private void TransitionToSelectedState()
    {
        Sequence seq = DOTween.Sequence();
        seq.SetTarget(transform);
        seq.SetUpdate(true);

        // 文字颜色过渡 - 强制解锁状态优先显示红色
        if (tmpDifficulty != null)
        {
            Color targetTextColor = isForceUnlocked ? forceUnlockedTextColor : selectedTextColor;
            seq.Join(tmpDifficulty.DOColor(targetTextColor, transitionDuration)
                .SetEase(transitionEase));
        }

        // 背景透明度过渡 - 平滑过渡到完全不透明
        if (background != null)
        {
            // Selected is the only ordinary state with a visible outline, which sets the chosen
            // difficulty apart from a hovered one.
            seq.Join(background.DOFade(selectedBackgroundAlpha, transitionDuration)
                .SetEase(transitionEase));
        }

        // 描边透明度过渡 - 平滑过渡到完全不透明
        if (imgOutline3 != null)
        {
            seq.Join(imgOutline3.DOFade(selectedOutlineAlpha, transitionDuration)
                .SetEase(transitionEase));
        }
    }
    
    /// <summary>
    /// 过渡到锁定状态
    /// </summary>
    private void TransitionToLockedState()
    {
        Sequence seq = DOTween.Sequence();
        seq.SetTarget(transform);
        seq.SetUpdate(true);
        
        // 文字颜色过渡
        if (tmpDifficulty != null)
        {
            // Locking runs at 60% of the transition time, for example 0.12 seconds when the
            // duration is 0.2.
            seq.Join(tmpDifficulty.DOColor(lockedTextColor, transitionDuration * 0.6f)
                .SetEase(transitionEase));
        }
        
        // 背景过渡到完全透明
        if (background != null)
        {
            seq.Join(background.DOFade(normalBackgroundAlpha, transitionDuration * 0.6f)
                .SetEase(transitionEase));
        }
        
        // 描边过渡到完全透明
        if (imgOutline3 != null)
        {
            seq.Join(imgOutline3.DOFade(normalOutlineAlpha, transitionDuration * 0.6f)
                .SetEase(transitionEase));
        }
        
        // 显示锁图
        if (lockIcon != null)
        {
            // The icon is switched on at once rather than faded, and its alpha is left as it is.
            lockIcon.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 过渡到强制解锁状态
    /// </summary>
    private void TransitionToForceUnlockedState()
    {
        // 根据当前状态保持背景和描边的透明度
        Sequence seq = DOTween.Sequence();
        seq.SetTarget(transform);
        seq.SetUpdate(true);

        // 文字颜色过渡 - 强制解锁状态优先显示红色，覆盖其他状态
        if (tmpDifficulty != null)
        {
            // Text is red in every force-unlocked case; only the background and outline vary with
            // selection and hover.
            Color targetTextColor = forceUnlockedTextColor;
            if (isSelected)
            {
                targetTextColor = forceUnlockedTextColor;
            }
            else if (isHighlighted)
            {
                targetTextColor = forceUnlockedTextColor;
            }
            seq.Join(tmpDifficulty.DOColor(targetTextColor, transitionDuration)
                .SetEase(transitionEase));
        }

        // 背景透明度过渡 - 按选中/悬停状态决定
        if (background != null)
        {
            // Background goes to 1 when selected, about 0.118 when hovered and 0 otherwise; the
            // outline below appears only when selected.
            float targetAlpha = normalBackgroundAlpha;
            if (isSelected)
            {
                targetAlpha = selectedBackgroundAlpha;
            }
            else if (isHighlighted)
            {
                targetAlpha = highlightedBackgroundAlpha;
            }
            seq.Join(background.DOFade(targetAlpha, transitionDuration)
                .SetEase(transitionEase));
        }

        // 描边透明度过渡 - 保持描边效果
        if (imgOutline3 != null)
        {
            float targetAlpha = isSelected ? selectedOutlineAlpha : normalOutlineAlpha;
            seq.Join(imgOutline3.DOFade(targetAlpha, transitionDuration)
                .SetEase(transitionEase));
        }

        // 显示半透明锁图
        if (lockIcon != null)
        {
            // The icon stays visible but fades to 0.3 alpha, instead of being hidden as it is
            // after a real unlock.
            lockIcon.gameObject.SetActive(true);
            seq.Join(lockIcon.DOFade(forceUnlockedLockAlpha, transitionDuration)
                .SetEase(transitionEase));
        }
    }

    /// <summary>
    /// 组件销毁时杀死所有相关动画
    /// </summary>
    private void OnDestroy()
    {
        // Stops any sequence still targeting the transform, so its tweens do not keep writing to
        // components of a destroyed object.
        transform.DOKill(false);
    }
}
