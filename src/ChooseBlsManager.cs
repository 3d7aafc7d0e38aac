/*
 * Specializes the generic selection manager for blessing cards and keeps a single static Instance.
 * The static Queue methods only wrap their parameters in a ChooseBlessingEvent and pass it to
 * EventQueueManager. The InternalStart overloads build a BlessingSelectionConfig and call
 * StartSelectionSession, refusing while a session is already active. Cards are generated only when
 * the ChooseBlessing prefab reports that it has loaded, using currentConfig, while the unload and
 * clear-cards events reset the UI state. The remaining public methods are thin wrappers that
 * forward to these paths.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 选择祝福管理器 - 处理祝福卡片的选择功能
/// 继承自泛型选择管理器基类，专门处理祝福卡片的选择
/// </summary>
public class ChooseBlsManager : GenericSelectionManager<BlessingCard>
{
    /// <summary>
    /// Set by the first instance to wake. Any later copy destroys its own GameObject.
    /// </summary>
    public static ChooseBlsManager Instance;
    
    /// <summary>
    /// 当前剩余轮数
    /// </summary>
    public int roundsRemaining => sessionState.RoundsRemaining;
    
    #region 单例模式
    protected override void Awake()
    {
        // 单例模式初始化
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        
        // 调用基类的Awake
        base.Awake();
    }
    #endregion

    #region 抽象方法实现
    /// <summary>
    /// 初始化祝福选择提供者
    /// </summary>
    protected override void InitializeProvider()
    {
        // Together with InitializeUIEvents, this supplies the blessing-specific provider and UI
        // event objects. The prefab and clear-cards handlers in this class also use uiEvents
        // directly.
        itemProvider = new BlessingSelectionProvider();
    }
    
    /// <summary>
    /// 初始化祝福UI事件
    /// </summary>
    protected override void InitializeUIEvents()
    {
        uiEvents = new BlessingUIEvents();
    }
    
    /// <summary>
    /// 获取重置选择次数
    /// 从属性管理器中获取ChooseBlsResetCount属性作为重置次数
    /// </summary>
    /// <returns>重置次数</returns>
    protected override int GetResetCount()
    {
        // 尝试从属性管理器获取重置次数
        if (AttributeManager.Instance == null)
        {
            // Without an AttributeManager, exactly one reset is allowed.
            Debug.LogWarning($"[{GetType().Name}] AttributeManager 不存在，使用默认重置次数 1");
            return 1; // 默认值
        }
        
        int resetCount = AttributeManager.Instance.GetIntAttribute("ChooseBlsResetCount");
        // Zero or negative values are raised to 1, so an attribute value of 3 gives three resets,
        // while 0 or -2 gives one.
        if (resetCount <= 0)
        {
            Debug.Log($"[{GetType().Name}] 重置次数 <= 0，使用默认值 1");
            resetCount = 1; // 至少允许1次重置
        }
        
        Debug.Log($"[{GetType().Name}] 从属性管理器获取重置次数: {resetCount}");
        return resetCount;
    }
    #endregion
    
    #region 生命周期
    protected override void OnEnable()
    {
        // Each subscription added here is removed in OnDisable, so a disabled manager receives no
        // prefab-load, prefab-unload or clear-cards events.
        base.OnEnable();
        
        // 订阅预制体加载和卸载事件
        EventHandler.AfterPrefabLoadEvent += OnAfterPrefabLoad;
        EventHandler.AfterPrefabUnloadEvent += OnAfterPrefabUnload;
        EventHandler.ChooseBls_ClearCardsEvent += OnClearCards;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        
        // 取消订阅预制体加载和卸载事件
        EventHandler.AfterPrefabLoadEvent -= OnAfterPrefabLoad;
        EventHandler.AfterPrefabUnloadEvent -= OnAfterPrefabUnload;
        EventHandler.ChooseBls_ClearCardsEvent -= OnClearCards;
    }
    #endregion

    #region 选择会话回调实现
    /// <summary>
    /// 开始选择会话时的初始化
    /// </summary>
    protected override void OnSessionStart()
    {
        // 祝福选择开始
        Debug.Log("选择祝福会话开始，加载中...");
    }
    
    /// <summary>
    /// 结束选择会话时的清理
    /// </summary>
    protected override void OnSessionEnd()
    {
        // 祝福选择结束 - 会通过卸载预制体事件触发恢复
    }
    #endregion
    #region 事件处理
    /// <summary>
    /// 预制体加载后的处理
    /// </summary>
    /// <param name="prefabType">加载的预制体类型</param>
    private void OnAfterPrefabLoad(PrefabSceneType prefabType)
    {
        // Other prefab types are ignored. For the blessing prefab, the reset and confirm buttons
        // are refreshed and the no-more-items flag is cleared. Card generation waits for this
        // event rather than happening when the session starts.
        if (prefabType == PrefabSceneType.ChooseBlessing)
        {
            
            UpdateResetButton();
            UpdateConfirmButtonState();
            uiEvents.TriggerNoMoreItems(false); // 重置按钮状态
            
            // 生成祝福卡片（UI已加载）
            if (currentConfig != null)
            {
                // When no config is held, the buttons are still refreshed but no cards are
                // generated.
                GenerateCardsWithConfig(currentConfig);
            }
            
            Debug.Log($"[{GetType().Name}] 选择祝福预制体加载完成，开始生成卡片");
        }
    }
    
    /// <summary>
    /// 预制体卸载后的处理
    /// </summary>
    /// <param name="prefabType">卸载的预制体类型</param>
    private void OnAfterPrefabUnload(PrefabSceneType prefabType)
    {
        // Only the no-more-items flag is reset here, so the next load of the prefab does not begin
        // with that flag still set.
        if (prefabType == PrefabSceneType.ChooseBlessing)
        {
            // 确保按钮状态重置
            uiEvents.TriggerNoMoreItems(false);
            Debug.Log($"[{GetType().Name}] 选择祝福预制体卸载完成，会话结束");
        }
    }
    
    /// <summary>
    /// 处理清除卡片事件
    /// </summary>
    private void OnClearCards()
    {
        // Clearing the selection together with the cards means no card stays selected after the
        // cards are cleared.
        currentlySelectedCard = null;
        uiEvents.TriggerNoMoreItems(false);
    }
    #endregion

    #region 公共静态方法 - 队列入口
    /// <summary>
    /// 祝福选择会话（随机配置）- 队列方式
    /// </summary>
    /// <param name="count">每轮生成的卡片数量</param>
    /// <param name="rounds">选择轮数</param>
    /// <param name="showEnhanced">是否显示强化标签</param>
    public static void QueueRandomChoose(int count, int rounds = 1, bool showEnhanced = false)
    {
        // No session starts here. The parameters are wrapped in an event and placed on
        // EventQueueManager, which must already exist, and the matching InternalStart overload is
        // run for that event later.
        var evt = new ChooseBlessingEvent(count, rounds, showEnhanced);
        EventQueueManager.Instance.EnqueueEvent(evt);
        Debug.Log($"[ChooseBlsManager] 队列：随机选择祝福事件，参数: {count}张卡片, {rounds}轮, 显示强化: {showEnhanced}");
    }
    
    /// <summary>
    /// 祝福选择会话（按稀有度配置）- 队列方式
    /// </summary>
    /// <param name="count">卡片数量</param>
    /// <param name="rarity">卡片稀有度</param>
    /// <param name="rounds">选择轮数</param>
    /// <param name="showEnhanced">是否显示强化标签</param>
    public static void QueueRarityChoose(int count, BlsRarity rarity, int rounds = 1, bool showEnhanced = false)
    {
        // Same as QueueRandomChoose, except every card is requested at the given rarity.
        var evt = new ChooseBlessingEvent(count, rarity, rounds, showEnhanced);
        EventQueueManager.Instance.EnqueueEvent(evt);
        Debug.Log($"[ChooseBlsManager] 队列：按稀有度选择祝福事件，参数: {count}张{rarity}卡片, {rounds}轮, 显示强化: {showEnhanced}");
    }
    
    /// <summary>
    /// 祝福选择会话（按分布配置）- 队列方式
    /// </summary>
    /// <param name="distribution">稀有度分布</param>
    /// <param name="rounds">选择轮数</param>
    /// <param name="showEnhanced">是否显示强化标签</param>
    public static void QueueDistributionChoose(RarityDistribution distribution, int rounds = 1, bool showEnhanced = false)
    {
        // The distribution is not checked here; the InternalStart overload rejects a null
        // distribution when the event is handled.
        var evt = new ChooseBlessingEvent(distribution, rounds, showEnhanced);
        EventQueueManager.Instance.EnqueueEvent(evt);
        Debug.Log($"[ChooseBlsManager] 队列：按分布选择祝福事件，参数: 使用自定义分布, {rounds}轮, 显示强化: {showEnhanced}");
    }
    #endregion

    #region 内部方法 - 由事件调用
    /// <summary>
    /// 内部方法：开始祝福选择会话（随机配置）
    /// </summary>
    /// <param name="count">每轮生成的卡片数量</param>
    /// <param name="rounds">选择轮数</param>
    /// <param name="showEnhanced">是否显示强化标签</param>
    /// <param name="onEnd">会话结束后的回调</param>
    internal void InternalStartChooseBlessingSession(int count, int rounds, bool showEnhanced, System.Action onEnd = null)
    {
        // A request made while a session is active is dropped with a warning rather than waiting
        // for that session, and its onEnd callback is not called.
        if (sessionState.IsActive)
        {
            Debug.LogWarning($"[{GetType().Name}] 已经在选择祝福状态中");
            return;
        }

        // 创建祝福选择配置
        var config = new BlessingSelectionConfig(
            new BlessingGenerationConfig(count, GenerationType.Random), 
            showEnhanced);
        
        // 启动选择会话
        StartSelectionSession(config, rounds, onEnd);
    }
    
    /// <summary>
    /// 内部方法：开始祝福选择会话（按稀有度配置）
    /// </summary>
    /// <param name="count">卡片数量</param>
    /// <param name="rarity">卡片稀有度</param>
    /// <param name="rounds">选择轮数</param>
    /// <param name="showEnhanced">是否显示强化标签</param>
    /// <param name="onEnd">会话结束后的回调</param>
    internal void InternalStartChooseBlessingSession(int count, BlsRarity rarity, int rounds, bool showEnhanced, System.Action onEnd = null)
    {
        if (sessionState.IsActive)
        {
            Debug.LogWarning($"[{GetType().Name}] 已经在选择祝福状态中");
            return;
        }

        // 创建祝福选择配置
        var config = new BlessingSelectionConfig(
            new BlessingGenerationConfig(count, rarity), 
            showEnhanced);
        
        // 启动选择会话
        StartSelectionSession(config, rounds, onEnd);
    }
    
    /// <summary>
    /// 内部方法：开始祝福选择会话（按分布配置）
    /// </summary>
    /// <param name="distribution">稀有度分布</param>
    /// <param name="rounds">选择轮数</param>
    /// <param name="showEnhanced">是否显示强化标签</param>
    /// <param name="onEnd">会话结束后的回调</param>
    internal void InternalStartChooseBlessingSession(RarityDistribution distribution, int rounds, bool showEnhanced, System.Action onEnd = null)
    {
        if (sessionState.IsActive)
        {
            Debug.LogWarning($"[{GetType().Name}] 已经在选择祝福状态中");
            return;
        }

        // The card count is the sum of the requirement counts, so requirements of 2 and 1 cards
        // give 3 cards per round.
        if (distribution == null)
        {
            Debug.LogError($"[{GetType().Name}] distribution 为空");
            return;
        }

        // 创建祝福选择配置
        var config = new BlessingSelectionConfig(
            new BlessingGenerationConfig(distribution.Requirements.Sum(r => r.Count), distribution), 
            showEnhanced);
        
        // 启动选择会话
        StartSelectionSession(config, rounds, onEnd);
    }
    #endregion

    #region 向后兼容的公共接口
    /// <summary>
    /// 便捷方法：生成多张随机祝福卡片进行选择（向后兼容）
    /// </summary>
    /// <param name="count">要生成的卡片数量</param>
    public void GetRandomCards(int count)
    {
        // Each of these wrappers queues with showEnhanced set to false, and the ones without a
        // rounds parameter request a single round.
        QueueRandomChoose(count, 1, false);
    }
    
    /// <summary>
    /// 便捷方法：生成随机祝福卡片进行选择（向后兼容）
    /// </summary>
    /// <param name="count">要生成的卡片数量</param> 
    public void GetRandomCard(int count)
    {
        // Forwards count unchanged, so it queues count cards exactly as GetRandomCards does.
        GetRandomCards(count);
    }
    
    /// <summary>
    /// 便捷方法：生成指定稀有度的祝福卡片进行选择（向后兼容）
    /// </summary>
    /// <param name="count">要生成的卡片数量</param>
    /// <param name="rarity">卡片稀有度</param>
    public void GetCardsWithRarity(int count, BlsRarity rarity)
    {
        QueueRarityChoose(count, rarity, 1, false);
    }
    
    /// <summary>
    /// 便捷方法：按自定义分布生成祝福卡片进行选择（向后兼容）
    /// </summary>
    /// <param name="distribution">稀有度分布</param>
    public void GetCardsWithDistribution(RarityDistribution distribution)
    {
        QueueDistributionChoose(distribution, 1, false);
    }
    
    /// <summary>
    /// 便捷方法：多轮祝福选择（向后兼容）
    /// </summary>
    /// <param name="count">每轮生成的卡片数量</param>
    /// <param name="rounds">选择轮数</param>
    public void GetRandomCardsMultiple(int count, int rounds)
    {
        QueueRandomChoose(count, rounds, false);
    }
    
    /// <summary>
    /// 便捷方法：按稀有度的多轮祝福选择（向后兼容）
    /// </summary>
    /// <param name="count">每轮生成的卡片数量</param>
    /// <param name="rarity">卡片稀有度</param>
    /// <param name="rounds">选择轮数</param>
    public void GetCardsWithRarityMultiple(int count, BlsRarity rarity, int rounds)
    {
        QueueRarityChoose(count, rarity, rounds, false);
    }
    
    /// <summary>
    /// 便捷方法：按分布的多轮祝福选择（向后兼容）
    /// </summary>
    /// <param name="distribution">稀有度分布</param>
    /// <param name="rounds">选择轮数</param>
    public void GetCardsWithDistributionMultiple(RarityDistribution distribution, int rounds)
    {
        QueueDistributionChoose(distribution, rounds, false);
    }
    
    /// <summary>
    /// 重置祝福选择（向后兼容）
    /// </summary>
    public void ResetBlessings()
    {
        // Delegates directly to the base class's reset logic.
        ResetSelection();
    }
    
    /// <summary>
    /// 强制结束祝福选择（调试用，向后兼容）
    /// </summary>
    public void ForceEndChooseBlessingSession()
    {
        // Ends the session at once through the base class without going through the event queue.
        EndSelectionSession();
    }
    
    /// <summary>
    /// 检查当前是否在祝福选择状态（向后兼容）
    /// </summary>
    /// <returns>是否在祝福选择状态</returns>
    public bool IsChoosingActive()
    {
        // Reports the base class's session state.
        return IsSelectionActive();
    }
    
    /// <summary>
    /// 获取当前选择配置信息（调试用，向后兼容）
    /// </summary>
    /// <returns>配置信息字符串</returns>
    public string GetCurrentConfigInfo()
    {
        // Returns the base class's session description.
        return GetCurrentSessionInfo();
    }
    
    /// <summary>
    /// 处理卡片点击（向后兼容）
    /// </summary>
    /// <param name="clickedCard">被点击的卡片</param>
    public void HandleCardClick(BlessingCard clickedCard)
    {
        // Routes the click to the base class's card-click handling.
        OnCardClicked(clickedCard);
    }
    #endregion
}
