/*
 * Curio layer over GenericSelectionManager<CurioCard>. It supplies a CurioSelectionProvider and
 * CurioUIEvents, keeps one static instance, and reacts when the ChooseCurio prefab loads or
 * unloads. Callers queue a ChooseCurioEvent through the static Queue methods. The Internal methods
 * then start a session with a CurioSelectionConfig and refuse to start while one is active. Cards
 * are generated when the prefab load event arrives, from currentConfig if a session has set one.
 */
using UnityEngine;

/// <summary>
/// 选择奇物管理器 - 处理奇物卡片的选择功能
/// 继承自泛型选择管理器基类，专门处理奇物卡片的选择
/// </summary>
public class ChooseCurioManager : GenericSelectionManager<CurioCard>
{
    public static ChooseCurioManager Instance;

    #region 单例模式
    protected override void Awake()
    {
        // The first instance is kept as Instance; any later one destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        base.Awake();
    }
    #endregion

    #region 抽象方法实现
    /// <summary>
    /// 初始化奇物选择提供者
    /// </summary>
    protected override void InitializeProvider()
    {
        itemProvider = new CurioSelectionProvider();
    }

    /// <summary>
    /// 初始化奇物UI事件
    /// </summary>
    protected override void InitializeUIEvents()
    {
        // The handlers below call uiEvents without a null check, so it must be set before they
        // run.
        uiEvents = new CurioUIEvents();
    }
    #endregion

    #region 生命周期
    protected override void OnEnable()
    {
        base.OnEnable();

        // These subscriptions are added after the base's own subscriptions, and OnDisable removes
        // the same three handlers.
        EventHandler.AfterPrefabLoadEvent += OnAfterPrefabLoad;
        EventHandler.AfterPrefabUnloadEvent += OnAfterPrefabUnload;
        EventHandler.ChooseCurio_ClearCardsEvent += OnClearCards;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        EventHandler.AfterPrefabLoadEvent -= OnAfterPrefabLoad;
        EventHandler.AfterPrefabUnloadEvent -= OnAfterPrefabUnload;
        EventHandler.ChooseCurio_ClearCardsEvent -= OnClearCards;
    }
    #endregion

    #region 选择会话回调实现
    /// <summary>
    /// 开始选择会话时的初始化
    /// </summary>
    protected override void OnSessionStart()
    {
        Debug.Log("选择奇物会话开始，加载中...");
    }
    #endregion

    #region 事件处理
    /// <summary>
    /// 选择奇物预制体加载完成后，刷新按钮并按当前配置生成卡片
    /// </summary>
    private void OnAfterPrefabLoad(PrefabSceneType prefabType)
    {
        if (prefabType != PrefabSceneType.ChooseCurio) return;

        // Buttons and the no-more message are refreshed before generation; when currentConfig is
        // null, the buttons update but no cards are created.
        UpdateResetButton();
        UpdateConfirmButtonState();
        uiEvents.TriggerNoMoreItems(false);

        if (currentConfig != null)
        {
            GenerateCardsWithConfig(currentConfig);
        }

        Debug.Log($"[{GetType().Name}] 选择奇物预制体加载完成，开始生成卡片");
    }

    /// <summary>
    /// 预制体卸载后的处理
    /// </summary>
    private void OnAfterPrefabUnload(PrefabSceneType prefabType)
    {
        if (prefabType != PrefabSceneType.ChooseCurio) return;

        uiEvents.TriggerNoMoreItems(false);
        Debug.Log($"[{GetType().Name}] 选择奇物预制体卸载完成，会话结束");
    }

    /// <summary>
    /// 处理清除卡片事件
    /// </summary>
    private void OnClearCards()
    {
        // The cards are gone, so the stored selection is dropped along with the no-more message.
        currentlySelectedCard = null;
        uiEvents.TriggerNoMoreItems(false);
    }
    #endregion

    #region 公共静态方法 - 队列入口
    /// <summary>
    /// 奇物选择会话（随机类型）- 队列方式
    /// </summary>
    /// <param name="count">每轮生成的卡片数量</param>
    /// <param name="rounds">选择轮数</param>
    public static void QueueRandomChoose(int count, int rounds = 1)
    {
        var evt = new ChooseCurioEvent(count, rounds);
        // The start is deferred through EventQueueManager, whose Instance must already exist; e.g.
        // QueueRandomChoose(3) queues 3 cards for 1 round.
        EventQueueManager.Instance.EnqueueEvent(evt);
        Debug.Log($"[ChooseCurioManager] 队列：随机选择奇物事件，参数: {count}张卡片, {rounds}轮");
    }

    /// <summary>
    /// 奇物选择会话（指定类型）- 队列方式
    /// </summary>
    /// <param name="count">每轮生成的卡片数量</param>
    /// <param name="type">奇物类型</param>
    /// <param name="rounds">选择轮数</param>
    public static void QueueTypeChoose(int count, CurioType type, int rounds = 1)
    {
        var evt = new ChooseCurioEvent(count, type, rounds);
        EventQueueManager.Instance.EnqueueEvent(evt);
        Debug.Log($"[ChooseCurioManager] 队列：按类型选择奇物事件，参数: {count}张{type}卡片, {rounds}轮");
    }
    #endregion

    #region 内部方法 - 由事件调用
    /// <summary>
    /// 内部方法：开始奇物选择会话（随机类型）
    /// </summary>
    internal void InternalStartChooseCurioSession(int count, int rounds, System.Action onEnd = null)
    {
        // A second start while a session is active only logs a warning, and that call's onEnd is
        // never stored.
        if (sessionState.IsActive)
        {
            Debug.LogWarning($"[{GetType().Name}] 已经在选择奇物状态中");
            return;
        }

        // count becomes the per-round card count in the config, while rounds and onEnd go to the
        // base session.
        StartSelectionSession(new CurioSelectionConfig(count), rounds, onEnd);
    }

    /// <summary>
    /// 内部方法：开始奇物选择会话（指定类型）
    /// </summary>
    internal void InternalStartChooseCurioSession(int count, CurioType type, int rounds, System.Action onEnd = null)
    {
        if (sessionState.IsActive)
        {
            Debug.LogWarning($"[{GetType().Name}] 已经在选择奇物状态中");
            return;
        }

        StartSelectionSession(new CurioSelectionConfig(count, type), rounds, onEnd);
    }
    #endregion

    #region 公共接口
    /// <summary>
    /// 强制结束奇物选择（跳过剩余轮次）
    /// </summary>
    public void ForceEndChooseCurioSession()
    {
        EndSelectionSession();
    }

    /// <summary>
    /// 检查当前是否在奇物选择状态
    /// </summary>
    public bool IsChoosingActive()
    {
        return IsSelectionActive();
    }
    #endregion
}
