/*
 * Runs a card-selection session for a subclass that supplies itemProvider and uiEvents through the
 * two abstract initializers called in Awake. StartSelectionSession records the rounds and the
 * per-round reset allowance in sessionState, then asks the provider for cards. UI events then
 * drive card clicks, resets that regenerate the cards, cancelling and confirming. A confirm hands
 * the chosen item to the provider at once and, after a 0.3 second delay, either starts the next
 * round or ends the session. EndSelectionSession runs the subclass hook, clears all state and
 * invokes the onEnd callback last.
 */
using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 通用选择管理器基类 - 统一处理所有选择类型的核心逻辑
/// 包括选择流程、重置机制、多轮支持等
/// </summary>
public abstract class GenericSelectionManager<TCard> : MonoBehaviour where TCard : MonoBehaviour, ISelectionCard
{
    // ========== 会话状态 ==========
    protected SelectionSessionState sessionState = new SelectionSessionState();
    
    // ========== 当前选择状态 ==========
    /// <summary>当前选中的卡片</summary>
    protected ISelectionCard currentlySelectedCard;
    
    /// <summary>当前配置</summary>
    protected ISelectionConfig currentConfig;
    
    // ========== 抽象属性（由子类提供） ==========
    /// <summary>选择项提供者</summary>
    protected ISelectionProvider itemProvider;
    
    /// <summary>UI事件处理器</summary>
    protected ISelectionUIEvents uiEvents;
    
    /// <summary>会话结束回调</summary>
    protected Action onEndCallback;
    
    // ========== 抽象方法（由子类实现） ==========
    
    /// <summary>初始化选择提供者</summary>
    protected abstract void InitializeProvider();
    
    /// <summary>初始化UI事件处理器</summary>
    protected abstract void InitializeUIEvents();
    
    // ========== 生命周期方法 ==========
    
    protected virtual void Awake()
    {
        // Both initializers run here, before OnEnable in Unity's call order, so uiEvents is
        // already set when the handlers are subscribed.
        InitializeProvider();
        InitializeUIEvents();
    }
    
    protected virtual void OnEnable()
    {
        if (uiEvents != null)
        {
            uiEvents.OnResetRequested += ResetSelection;
            uiEvents.OnConfirmRequested += OnConfirmSelection;
            uiEvents.OnCardClicked += OnCardClicked;
            uiEvents.OnCancelRequested += OnCancelSelection;
        }
    }
    
    protected virtual void OnDisable()
    {
        // Unsubscribing mirrors OnEnable, so a disabled manager stops reacting to UI events until
        // it is enabled again.
        if (uiEvents != null)
        {
            uiEvents.OnResetRequested -= ResetSelection;
            uiEvents.OnConfirmRequested -= OnConfirmSelection;
            uiEvents.OnCardClicked -= OnCardClicked;
            uiEvents.OnCancelRequested -= OnCancelSelection;
        }
    }
    
    // ========== 核心接口方法 ==========
    
    /// <summary>
    /// 获取重置次数（由子类重写）
    /// </summary>
    protected virtual int GetResetCount()
    {
        // Called once by each StartSelectionSession. The value becomes ResetCountTotal, which
        // ProceedToNextRound restores at every new round.
        return 1; // 默认重置次数
    }
    
    /// <summary>
    /// 开启选择界面
    /// </summary>
    public virtual void StartSelectionSession(ISelectionConfig config, int rounds = 1, Action onEnd = null)
    {
        // A second start while a session is active is ignored, and the running session keeps its
        // config and onEnd.
        if (sessionState.IsActive)
        {
            Debug.LogWarning($"[{GetType().Name}] 已经在选择状态中");
            return;
        }
        
        // 确保至少有一轮
        if (rounds < 1)
        {
            // Non-positive rounds become a single round, so 0 or -2 both run one round.
            rounds = 1;
        }
        
        // 设置配置和轮次信息
        currentConfig = config;
        
        // 使用SessionState管理轮次
        sessionState.RoundsTotal = rounds;
        sessionState.RoundsRemaining = rounds;
        
        // 使用SessionState管理重置次数
        int resetCount = GetResetCount();
        sessionState.ResetCountTotal = resetCount;
        sessionState.ResetCountRemaining = resetCount;
        
        // 使用SessionState管理状态
        sessionState.IsActive = true;
        
        // 设置结束回调
        onEndCallback = onEnd;
        
        // 调用子类的会话开始回调
        OnSessionStart();
        
        // 生成选择项卡片
        GenerateCardsWithConfig(config);
    }
    
    /// <summary>
    /// 会话开始时的回调（由子类重写）
    /// </summary>
    protected virtual void OnSessionStart()
    {
        // 子类可以重写此方法来进行额外的初始化
    }
    
    /// <summary>
    /// 强制退出选择界面
    /// </summary>
    public virtual void EndSelectionSession()
    {
        if (!sessionState.IsActive)
        {
            Debug.LogWarning($"[{GetType().Name}] 不在选择状态中");
            return;
        }
        
        // 调用子类的会话结束回调
        OnSessionEnd();
        
        // OnSessionEnd has already run above while the config, the selection and the counters were
        // still set, so subclasses can read them during cleanup.
        var endCallback = onEndCallback;
        onEndCallback = null;
        
        // 重置会话状态
        sessionState.IsActive = false;
        currentlySelectedCard = null;
        currentConfig = null;
        
        // 重置SessionState的计数器
        sessionState.ResetCountRemaining = 1;
        // The counters go back to 1, not 0, and IsConfirmInProgress is cleared, which also
        // completes a confirm that ended the session.
        sessionState.ResetCountTotal = 1;
        sessionState.RoundsRemaining = 1;
        sessionState.RoundsTotal = 1;
        sessionState.IsConfirmInProgress = false;
        
        // 执行结束回调
        try
        {
            // onEnd is cleared and the state reset before it runs, so it runs at most once even
            // when it throws, and it may start a new session.
            endCallback?.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError($"[{GetType().Name}] 执行 onEnd 回调时发生异常: {e}");
        }
    }
    
    /// <summary>
    /// 会话结束时的回调（由子类重写）
    /// </summary>
    protected virtual void OnSessionEnd()
    {
        // 子类可以重写此方法来进行清理或数据恢复
    }
    
    // ========== 选择处理方法 ==========
    
    /// <summary>
    /// 选卡点击回调
    /// </summary>
    protected virtual void OnCardClicked(ISelectionCard clickedCard)
    {
        // Clicks outside a session or with a null card are ignored. Clicking the card that is
        // already selected calls BeSelected again without CancelSelected.
        if (!sessionState.IsActive || clickedCard == null) return;
        
        // 取消之前选中的卡片
        if (currentlySelectedCard != null && currentlySelectedCard != clickedCard)
        {
            currentlySelectedCard.CancelSelected();
        }
        
        // 选中当前卡片
        currentlySelectedCard = clickedCard;
        currentlySelectedCard.BeSelected();
        
        // The confirm button stays disabled while a confirm is in progress, even though the
        // selection itself still changes.
        UpdateConfirmButtonState();
    }
    
    /// <summary>
    /// 确认选择回调
    /// </summary>
    protected virtual void OnConfirmSelection()
    {
        if (!sessionState.IsActive || currentlySelectedCard == null)
        {
            Debug.LogWarning($"[{GetType().Name}] 没有选择任何项目或不在选择状态，无法确认");
            return;
        }
        
        // Blocks a second confirm during the 0.3 second delay, which would otherwise confirm the
        // same item again and count the round down twice.
        if (sessionState.IsConfirmInProgress)
        {
            Debug.Log($"[{GetType().Name}] 确认处理中，请勿重复操作");
            return;
        }
        
        // 设置会话状态
        sessionState.IsConfirmInProgress = true;
        uiEvents.TriggerConfirmUIChanged(false);
        
        // 获取当前选择
        var selectedCard = currentlySelectedCard;
        selectedCard.TriggerHighlight();
        
        var selectedItem = selectedCard.GetCurrentItem();
        // The provider learns of the choice immediately; only the move to the next round or the
        // end of the session waits for the delay.
        Debug.Log($"[{GetType().Name}] 确认选择: {selectedItem.DisplayName}");
        
        // 调用提供者确认选择
        itemProvider.ConfirmSelection(selectedItem);
        
        // 延迟处理，让动画完成，使用真实时间避免timeScale=0冻结
        DOVirtual.DelayedCall(0.3f, () =>
        {
            // 检查是否还有下一轮
            if (sessionState.IsMultiSelecting && sessionState.RoundsRemaining > 1)
            {
                // With 3 rounds, the first confirm sees RoundsRemaining 3 and moves it to 2, the
                // second moves it from 2 to 1, and the third sees 1 and ends the session, for
                // three confirms in total. The flag is cleared only after the new round's cards
                // exist.
                ProceedToNextRound();
                sessionState.IsConfirmInProgress = false;
            }
            else
            {
                // Single-round sessions always take this branch, and EndSelectionSession clears
                // IsConfirmInProgress itself.
                EndSelectionSession();
            }
            
            // After EndSelectionSession this disables confirm, since the session is inactive and
            // no card is selected.
            UpdateConfirmButtonState();
            
        }).SetUpdate(true); // 关键：使用真实时间避免timeScale=0时DoTween冻结
    }
    
    /// <summary>
    /// 取消选择回调
    /// </summary>
    protected virtual void OnCancelSelection()
    {
        if (!sessionState.IsActive)
        {
            Debug.LogWarning($"[{GetType().Name}] 不在选择状态，无法取消");
            return;
        }
        
        // 如果正在确认中，不允许取消
        if (sessionState.IsConfirmInProgress)
        {
            // Cancel is refused during a confirm, so the session is not ended underneath the
            // pending delayed call.
            Debug.Log($"[{GetType().Name}] 正在确认中，无法取消操作");
            return;
        }
        
        // 退出选择状态
        EndSelectionSession();
    }
    
    // ========== 核心逻辑方法 ==========
    
    /// <summary>
    /// 重置选择 - 重新生成所有卡片
    /// </summary>
    protected virtual void ResetSelection()
    {
        if (!sessionState.IsActive)
        {
            Debug.LogWarning($"[{GetType().Name}] 不在选择状态，无法重置");
            return;
        }
        
        // Resets are spent before the cards are regenerated. With 2 per round the text reads 1/2
        // after the first reset and 0/2 after the second, and a third request stops here.
        if (sessionState.ResetCountRemaining <= 0)
        {
            Debug.Log($"[{GetType().Name}] 没有剩余重置次数");
            return;
        }
        
        if (currentConfig == null)
        {
            Debug.LogWarning($"[{GetType().Name}] 没有可用的配置来重置");
            return;
        }
        
        // 禁用确认按钮
        uiEvents.TriggerConfirmUIChanged(false);
        
        // 减少重置次数
        sessionState.ResetCountRemaining--;
        
        // 清理当前卡片
        uiEvents.TriggerClearCards();
        // The old selection is dropped along with the cards, so confirm stays disabled until a new
        // card is clicked.
        currentlySelectedCard = null;
        
        // 重新生成选择项（强制刷新）
        var newItems = itemProvider.GenerateItems(currentConfig, true);
        
        // 创建新卡片
        uiEvents.TriggerCreateCards(newItems);
        
        // 更新UI状态
        bool noMoreItems = newItems == null || newItems.Count == 0;
        // A null or empty item list counts as no more items for the UI.
        uiEvents.TriggerNoMoreItems(noMoreItems);
        UpdateResetButton();
        
        Debug.Log($"[{GetType().Name}] 重置完成，剩余次数: {sessionState.ResetCountRemaining}/{sessionState.ResetCountTotal}");
    }
    
    /// <summary>
    /// 生成卡片内容 - 基于配置生成新的可选项目
    /// </summary>
    protected virtual void GenerateCardsWithConfig(ISelectionConfig config)
    {
        // This method neither clears currentlySelectedCard nor changes the reset counts; its
        // callers handle those.
        if (!sessionState.IsActive)
        {
            Debug.LogWarning($"[{GetType().Name}] 不在选择状态，无法生成卡片");
            return;
        }
        
        // 清理当前卡片
        uiEvents.TriggerClearCards();
        
        // 生成新的选择项（强制刷新）
        var generatedItems = itemProvider.GenerateItems(config, true);
        
        // 创建新卡片
        uiEvents.TriggerCreateCards(generatedItems);
        
        // 更新UI状态
        bool noMoreItems = generatedItems == null || generatedItems.Count == 0;
        uiEvents.TriggerNoMoreItems(noMoreItems);
        UpdateResetButton();
        
        Debug.Log($"[{GetType().Name}] 生成卡片: {config.GetDescription()} | 剩余: {sessionState.RoundsRemaining}/{sessionState.RoundsTotal}");
    }
    
    /// <summary>
    /// 进入下一轮
    /// </summary>
    protected virtual void ProceedToNextRound()
    {
        if (!sessionState.IsActive || currentConfig == null)
        {
            Debug.LogWarning($"[{GetType().Name}] 无法进入下一轮");
            return;
        }
        
        // 减少轮次
        sessionState.RoundsRemaining = Mathf.Max(0, sessionState.RoundsRemaining - 1);
        
        // 触发轮次剩余变更事件
        uiEvents.TriggerRoundsRemainingChanged(sessionState.RoundsRemaining);
        
        Debug.Log($"[{GetType().Name}] 进入下一轮，剩余: {sessionState.RoundsRemaining}/{sessionState.RoundsTotal}");
        
        // 如果没有剩余轮次，直接结束选择
        if (sessionState.RoundsRemaining <= 0)
        {
            // RoundsRemaining is floored at 0 just above, and reaching 0 ends the session instead
            // of generating another round.
            EndSelectionSession();
            return;
        }
        
        // 清理当前选择状态
        uiEvents.TriggerClearCards();
        // Each new round gets its full reset allowance back from ResetCountTotal before its cards
        // are generated.
        currentlySelectedCard = null;
        
        // 重置重置计数为初始值
        sessionState.ResetCountRemaining = sessionState.ResetCountTotal;
        
        // 重新生成卡片
        GenerateCardsWithConfig(currentConfig);
        
        // 更新按钮状态
        UpdateResetButton();
        UpdateConfirmButtonState();
    }
    
    // ========== UI 更新方法 ==========
    
    /// <summary>
    /// 更新重置按钮显示
    /// </summary>
    protected virtual void UpdateResetButton()
    {
        // Reset is offered only while a session is active, a config exists and at least one reset
        // remains. The text shows remaining over total, such as 1/2.
        bool canReset = currentConfig != null && sessionState.CanReset && sessionState.IsActive;
        string buttonText = $"{sessionState.ResetCountRemaining}/{sessionState.ResetCountTotal}";
        
        uiEvents.TriggerResetUIChanged(canReset, buttonText);
    }
    
    /// <summary>
    /// 更新确认按钮状态
    /// </summary>
    protected virtual void UpdateConfirmButtonState()
    {
        bool interactable = !sessionState.IsConfirmInProgress && 
                           currentlySelectedCard != null && 
                           sessionState.IsActive;
        
        uiEvents.TriggerConfirmUIChanged(interactable);
    }
    
    // ========== 查询方法 ==========
    
    /// <summary>
    /// 是否处于选择状态
    /// </summary>
    public virtual bool IsSelectionActive()
    {
        return sessionState.IsActive;
    }
    
    /// <summary>
    /// 获取当前会话信息（调试用）
    /// </summary>
    public virtual string GetCurrentSessionInfo()
    {
        // Without a config, which is always the case outside a session, only a fixed placeholder
        // is returned.
        if (currentConfig == null) return "无配置";
        
        return $"{currentConfig.GetDescription()} | " +
               $"重置: {sessionState.ResetCountRemaining}/{sessionState.ResetCountTotal} | " +
               $"状态: {(sessionState.IsActive ? "选择中" : "未激活")} | " +
               $"轮次: {sessionState.RoundsRemaining}/{sessionState.RoundsTotal}";
    }
}
