/*
 * Runs one play session as a singleton, from setup through map travel to final settlement.
 * StartNewGame resets the run and loads variant 0 of the world's plane, and each OnCellReached
 * arrival marks the cell, autosaves and runs EnterIsland. EnterIsland hands the island to a
 * controller by type and waits until islandCompleted is set through NotifyIslandFinished;
 * afterwards it syncs session data, shows the map and, on an end cell, moves to the next variant
 * or to victory. Defeat and interrupts release that wait through isGameInterrupted before
 * settling. Team usage counts and steps live here too, raised through instance events and
 * GameProgressManagerHandler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// 游戏进度管理器 - 永久存在的游戏流程控制器
/// 职责：管理位面流程、岛屿切换、游戏阶段转换
/// </summary>
public class GameProgressManager : Singleton<GameProgressManager>
{
    [Header("配置")]
    [SerializeField] private WorldConfig currentWorld;      // 当前世界配置
    /// <summary>
    /// Reset to 0 by InitializeGameData and CleanupGameData; variant progress itself is tracked by
    /// currentVariantIndex below.
    /// </summary>
    [SerializeField] private int currentPlaneIndex;          // 当前位面索引，从0开始

    [Header("游戏状态")]
    private bool isGameRunning = false;                      // 游戏是否进行中
    /// <summary>
    /// Taken from the current variant in StartPlane and LoadVariant; IsLastCellInPlane and
    /// ForceCompleteCurrentPlane walk its gridCells, and cleanup sets it back to null.
    /// </summary>
    private SceneNaviWorldConfig currentNaviConfig;          // 当前导航配置（含所有岛屿数据）
    private WorldPlane currentPlane;                         // 当前位面（包含planeIndex和excludePrefabIds）
    /// <summary>
    /// Index into currentPlane.variants; OnPlaneCompleted adds 1 to choose the next one, so with 3
    /// variants finishing index 2 gives 3, which is not below 3 and leads to victory.
    /// </summary>
    [SerializeField] private int currentVariantIndex;        // 当前变体索引
    private WorldPlane.PlaneVariant currentVariant;          // 当前加载的变体

    // 游戏开始队伍（只在游戏开始时配对一次）
    private List<int> gameStartTeam;                        // 游戏开始时的植物ID列表

    // 游戏使用队伍（记录使用次数）
    private GameTeamData currentGameTeam;                   // 当前游戏队伍数据

    // 进度数据记录类
    private GameSessionData currentSessionData;            // 当前局游戏会话数据

    // 岛屿内容完成标志（由 ForceEndActiveIsland / NotifyIslandFinished 设置）
    private bool islandCompleted = false;
    // 当前正在处理的岛屿 cell（由 EnterIsland 设置）
    private SceneNaviGridCell activeIslandCell = null;
    /// <summary>
    /// Set by defeat and interrupt settlement before they release the island wait, so EnterIsland
    /// returns without running EndIslandLogic or CheckPlaneCompletion.
    /// </summary>
    private bool isGameInterrupted = false;  // 标记玩家是否中断游戏，CleanupGameData 时检查

    private int currentStepCount;
    /// <summary>
    /// Read once when the component is created; InitializeGameData copies it into currentStepCount
    /// at the start of each run.
    /// </summary>
    private int initialStepCount = Settings.Step.initialStepCount;

    // 岛屿事件
    public event Action<SceneNaviGridCell> OnIslandStarted;    // 岛屿内容开始时触发（参数：当前岛屿格子）
    /// <summary>
    /// OnIslandEnded fires from EndIslandLogic only, so an island closed by defeat or interrupt
    /// raises OnIslandStarted without a matching end.
    /// </summary>
    public event Action<SceneNaviGridCell> OnIslandEnded;      // 岛屿内容结束时触发（参数：当前岛屿格子）

    // 游戏队伍事件
    public event Action<GameTeamData> OnGameTeamChanged;

    // ⭐ 步数变化事件
    public event Action<int> OnStepCountChanged;

    #region 	属性方法
    protected override void Awake()
    {
        base.Awake();
    }

    // 为 OnCellReached 绑定
    private void OnEnable()
    {
        // The subscription follows the component's enabled state; arrivals that happen while it is
        // disabled are not processed.
        SceneNaviEventHandler.OnCellReached += OnCellReached;
    }

    private void OnDisable()
    { 
        SceneNaviEventHandler.OnCellReached -= OnCellReached;
    }

    // 公共设置方法
    public void SetStepCount(int count) // 设置当前步数
    {
        // Assigns the count without raising OnStepCountChanged or the handler, so listeners see
        // the new value only after the next ConsumeSteps or AddSteps.
        currentStepCount = count;
    }
    #endregion

    /// <summary>
    /// 开始新游戏
    /// </summary>
    public void StartNewGame()
    {
        // isGameRunning becomes true inside StartGameSequence and false in PerformGameSettlement,
        // so only one run can be started at a time.
        if (isGameRunning)
        {
            Debug.LogWarning("游戏已在运行中！");
            return;
        }

        // 获取选中的世界
        currentWorld = TemporaryPlayerInfoManager.Instance.playerInfo.selectedWorld;
        // Returning here leaves isGameRunning false, so StartNewGame can be called again once a
        // world is selected.
        if (currentWorld == null)
        {
            Debug.LogError("未选择世界，无法开始游戏！");
            return;
        }

        // A coroutine runs synchronously up to its first yield, so initialization and the flag
        // below are done before StartNewGame returns.
        StartCoroutine(StartGameSequence());
    }

    /// <summary>
    /// 游戏启动序列
    /// </summary>
    private IEnumerator StartGameSequence()
    {
        Debug.Log($"开始游戏: {currentWorld.GetDisplayName()}");
        // Set before InitializeGameData so a StartNewGame call made by a listener during
        // initialization is rejected.
        isGameRunning = true;

        // 初始化进度数据（会话数据保留，账户数据从存档加载）
        InitializeGameData();

        // 开始第一个位面
        yield return StartPlane(0);
    }

    /// <summary>
    /// 检查当前位面是否是首次进入
    /// </summary>
    /// <returns>true=首次进入，false=已进入过（刷新或重开）</returns>
    public bool IsCurrentPlaneFirstEntry()
    {
        // With no plane (before a run or after cleanup) this reports not-first-entry.
        if (currentPlane == null)
        {
            return false;
        }
        return !currentPlane.HasEnteredPlane();
    }

    /// <summary>
    /// 标记当前位面已被进入
    /// </summary>    
    public void MarkCurrentPlaneEntered()
    {
        if (currentPlane != null)
        {
            currentPlane.MarkPlaneEntered();
            Debug.Log($"[GameProgressManager] 标记位面已进入: {currentPlane.planeName}");
        }
    }

    // 处理岛屿开始与完成逻辑
    private void OnCellReached(SceneNaviGridCell cell)
    {
        // Reads cell.q and cell.r directly, so the event must supply a non-null cell;
        // EnterIsland's null check comes after this.
        Debug.Log($"到达岛屿: ({cell.q}, {cell.r}) - {cell.sceneNaviData?.naviName}");

        // 标记格子已到过
        if (currentPlane != null)
        {
            // The visited mark is written before the autosave call below.
            currentPlane.MarkCellVisited(cell.q, cell.r);
        }

        // 到达格子时自动保存本局
        GameSessionSaveManager.Instance?.SaveCurrentSession();

        // The island flow runs as its own coroutine, so this handler returns at once while
        // EnterIsland waits for completion.
        StartCoroutine(EnterIsland(cell));
    }

    #region 游戏队伍管理
    
    /// <summary>
    /// 初始化游戏数据（进度数据 + 队伍数据）
    /// </summary>
    private void InitializeGameData()
    {
        Debug.Log("[GameProgressManager] ========== 开始游戏初始化 ==========");

        // 1. 重置位面状态（进度数据）
        currentPlaneIndex = 0;
        // StartGameSequence then calls StartPlane(0), matching this reset.
        currentVariantIndex = 0;

        // 2. 初始化队伍数据 - 重新核算队伍内容
        // ⭐ 游戏初始阶段:重新计算队伍(这时才使用GameTeamData)
        var teamManager = TeamManager.Instance;
        // Without a TeamManager the start team is empty, so InitializeGameTeam creates no usages
        // and only broadcasts an empty team.
        if (teamManager == null)
        {
            Debug.LogError("TeamManager 未找到！");
            gameStartTeam = new List<int>();
        }
        else
        {
            TeamData teamData = teamManager.GetCurrentTeam();
            // Copies the ID list so later edits to the TeamManager's team do not change the team
            // this run started with.
            gameStartTeam = new List<int>(teamData.teamPlantIds);
        }

        Debug.Log($"[GameProgressManager] 游戏开始队伍配对: {string.Join(", ", gameStartTeam)}");

        // currentGameTeam 是游戏核心 随队伍设置一起设置
        currentGameTeam = new GameTeamData();

        // 3. 初始化游戏队伍使用次数
        InitializeGameTeam();

        // 4. 重置奇物池（为新游戏准备）
        if (CurioManager.Instance != null)
        {
            CurioManager.Instance.InitializeCurioPool();
            Debug.Log("[GameProgressManager] 奇物池已重置");
        }

        // ⭐ 4.1 重置祝福池（为新游戏准备）
        if (BlessingManager.Instance != null)
        {
            BlessingManager.Instance.InitializeBlessingPool();
            Debug.Log("[GameProgressManager] 祝福池已重置");
        }

        // 5. 清空临时道具储物柜（重新开始游戏，已收集的临时物品应丢弃）
        if (ItemManager.Instance != null)
        {
            // Temporary items are cleared first, then the cosmic fragment count is set, so the run
            // starts with exactly the configured amount.
            ItemManager.Instance.ClearAllTemporaryItems();
            // 按设置值初始化宇宙碎片（见Settings.InitSessionItemCount配置表）
            ItemManager.Instance.SetItemCount("CosmicFragment", Settings.InitSessionItemCount.cosmicFragment);
            Debug.Log($"[GameProgressManager] 临时道具已清空,宇宙碎片初始化为: {Settings.InitSessionItemCount.cosmicFragment}");
        }

        // 6. 清空植物数据池（重新开始游戏，避免图鉴残留）
        if (GlobalPlantDataManager.Instance != null)
        {
            GlobalPlantDataManager.Instance.ClearSavedPlants();
        }

        // 6.5. 清空事件历史记录（重新开始游戏）
        if (EventManager.Instance != null)
        {
            EventManager.Instance.ClearEventHistory();
            Debug.Log("[GameProgressManager] 事件历史已清空");
        }

        // 7. 初始化步数 ★★★ 使用固定常量，确保跨局一致性
        currentStepCount = initialStepCount;
        // Both the instance event and the static handler are raised, so listeners of either kind
        // see the reset count.
        OnStepCountChanged?.Invoke(currentStepCount);
        GameProgressManagerHandler.CallStepCountChanged(currentStepCount);

        // 8. 清理残留的位面进度数据
        if (currentWorld != null && currentWorld.worldPlane != null)
        {
            // Clears progress stored on the world's plane before StartPlane reads that plane for
            // the new run.
            currentWorld.worldPlane.ClearPlaneProgress();
            Debug.Log("[GameProgressManager] 位面进度已清除");
        }

        // ⭐ 8.5 初始化难度系统
        var selectedDifficulty = TemporaryPlayerInfoManager.Instance?.playerInfo?.selectedDifficulty;       // 玩家已选的难度数据
        // A missing manager or a missing difficulty selection skips difficulty setup with a
        // warning; the run still starts.
        if (DifficultyManager.Instance != null && selectedDifficulty != null)
        {
            DifficultyManager.Instance.InitializeDifficulty(selectedDifficulty);
            Debug.Log("[GameProgressManager] 难度系统已初始化");
        }
        else
        {
            Debug.LogWarning("[GameProgressManager] 难度系统初始化跳过（DifficultyManager或难度配置缺失）");
        }

        // 9. 初始化游戏会话数据（一局游戏的完整统计）
        currentSessionData = new GameSessionData();
        // Starts the session's own tracking before the result fields are set.
        currentSessionData.OnGameStart();
        // Defaults to a non-victory with reason Error; PerformGameSettlement overwrites both with
        // the real outcome.
        currentSessionData.isVictory = false; // 游戏开始默认失败终局
        currentSessionData.endReason = GameEndReason.Error; // 默认游戏终止理由
        isGameInterrupted = false;  // 新游戏开始时重置中断标志

        Debug.Log("[GameProgressManager] ========== 游戏初始化完成 ==========");

        // 触发游戏开始事件
        GameProgressManagerHandler.CallWorldStarted(currentWorld);
    }

    /// <summary>
    /// 初始化游戏队伍（设置每只植物的使用次数）
    /// </summary>
    private void InitializeGameTeam()
    {
        // Cleared before refilling so entries from a previous run cannot remain.
        currentGameTeam.plantUsages.Clear();

        // The list position is the team slot and decides the starting uses.
        for (int i = 0; i < gameStartTeam.Count; i++)
        {
            int plantId = gameStartTeam[i];
            int positionIndex = i;

            // 计算初始次数（按位置决定）
            int uses = CalculateInitialUsageCount(positionIndex);

            // 创建使用数据
            PlantUsageData usageData = new PlantUsageData
            {
                plantId = plantId,
                remainingUses = uses,
                maxUses = uses,
                positionIndex = positionIndex
            };

            // Keyed by plant ID: if an ID appears twice, the later slot's entry replaces the
            // earlier one, though a usage event is raised for each.
            currentGameTeam.plantUsages[plantId] = usageData;
            Debug.Log($"植物 {plantId} (位置{positionIndex}) 初始使用次数: {uses}");

            // ⭐ 通过静态EventManager触发事件
            GameProgressManagerHandler.CallPlantUsageChanged(plantId, usageData);
        }

        // ⭐ 通过实例和静态EventManager都触发事件
        OnGameTeamChanged?.Invoke(currentGameTeam);
        // ⭐ 通过静态EventManager触发事件
        GameProgressManagerHandler.CallGameTeamChanged(currentGameTeam);
    }

    /// <summary>
    /// 计算初始使用次数（根据位置）
    /// 第1个位置（index=0）: 5次, 第2个位置（index=1）: 4次, 第3个位置（index=2）: 3次
    /// 第4个位置（index=3）: 2次, 其余位置: 2次
    /// </summary>
    private int CalculateInitialUsageCount(int positionIndex)
    {
        // Slots 0 to 3 get 5 minus the index, so 5, 4, 3 and 2; slot 4 and beyond fall through to
        // 2, as does any negative index.
        if (positionIndex >= 0 && positionIndex <= 3)
        {
            return 5 - positionIndex;
        }
        // 第5个及以后的位置: 
        else
        {
            return 2;
        }
    }

    /// <summary>
    /// 设置植物使用次数（最大次数与剩余次数同时设置）
    /// </summary>
    public void SetPlantUsageCount(int plantId, int usageCount)
    {
        // Fails with a warning before a run starts, after cleanup, or for a plant not in the start
        // team.
        if (currentGameTeam == null || !currentGameTeam.plantUsages.ContainsKey(plantId))
        {
            Debug.LogWarning($"植物 {plantId} 不在当前游戏队伍中");
            return;
        }

        PlantUsageData usage = currentGameTeam.plantUsages[plantId];
        // 最大次数与剩余次数都设为新值
        usage.maxUses = usageCount;
        usage.remainingUses = usageCount;

        // The instance event is raised before the two static handler calls, the same order used by
        // ConsumePlantUsage and RestorePlantUsage.
        OnGameTeamChanged?.Invoke(currentGameTeam);

        // ⭐ 通过静态EventManager触发事件
        GameProgressManagerHandler.CallPlantUsageChanged(plantId, usage);
        // ⭐ 通过静态EventManager触发事件
        GameProgressManagerHandler.CallGameTeamChanged(currentGameTeam);
    }

    /// <summary>
    /// 池子植物选择在消耗植物
    /// 选择植物后调用，减少1次使用次数
    /// </summary>
    public bool ConsumePlantUsage(int plantId)
    {
        if (currentGameTeam == null || !currentGameTeam.plantUsages.ContainsKey(plantId))
        {
            Debug.LogWarning($"植物 {plantId} 不在当前游戏队伍中");
            return false;
        }

        PlantUsageData usage = currentGameTeam.plantUsages[plantId];

        // Returns false both for an exhausted plant and for one not in the team; callers cannot
        // tell the two apart.
        if (usage.remainingUses <= 0)
        {
            Debug.LogWarning($"植物 {plantId} 使用次数已耗尽");
            return false;
        }

        // For example, 3/5 becomes 2/5; the guard above keeps this from going below zero.
        usage.remainingUses--;
        Debug.Log($"植物 {plantId} 使用次数减少，剩余: {usage.remainingUses}/{usage.maxUses}");

        OnGameTeamChanged?.Invoke(currentGameTeam);

        // ⭐ 通过静态EventManager触发事件
        GameProgressManagerHandler.CallPlantUsageChanged(plantId, usage);

        // ⭐ 通过实例和静态EventManager都触发队伍变化事件
        // ⭐ 通过静态EventManager触发事件
        GameProgressManagerHandler.CallGameTeamChanged(currentGameTeam);

        return true;
    }

    /// <summary>
    /// 恢复植物使用次数（撤销等操作）
    /// </summary>
    public void RestorePlantUsage(int plantId, int amount)
    {
        if (currentGameTeam == null || !currentGameTeam.plantUsages.ContainsKey(plantId))
        {
            Debug.LogWarning($"植物 {plantId} 不在当前游戏队伍中");
            return;
        }

        PlantUsageData usage = currentGameTeam.plantUsages[plantId];
        // Capped at maxUses: remaining 2, max 5, amount 4 gives min(6, 5) = 5. There is no lower
        // limit, so a negative amount can push the count below zero.
        usage.remainingUses = Mathf.Min(usage.remainingUses + amount, usage.maxUses);

        OnGameTeamChanged?.Invoke(currentGameTeam);

        // ⭐ 通过静态EventManager触发事件
        GameProgressManagerHandler.CallPlantUsageChanged(plantId, usage);

        // ⭐ 通过静态EventManager触发队伍变化事件
        GameProgressManagerHandler.CallGameTeamChanged(currentGameTeam);
    }

    /// <summary>
    /// 获取植物剩余使用次数
    /// </summary>
    public int GetPlantRemainingUses(int plantId)
    {
        // Unknown plants and a missing team report 0, the same as an exhausted plant.
        if (currentGameTeam == null || !currentGameTeam.plantUsages.ContainsKey(plantId))
        {
            return 0;
        }

        return currentGameTeam.plantUsages[plantId].remainingUses;
    }

    /// <summary>
    /// 获取当前游戏使用队伍
    /// </summary>
    public GameTeamData GetCurrentGameTeam()
    {
        // Returns the live object, so changes made by callers affect this run's usage data
        // directly and raise no events.
        return currentGameTeam;
    }

    /// <summary>
    /// 获取游戏开始队伍（只读）
    /// </summary>
    public List<int> GetGameStartTeam()
    {
        // Returns a copy so callers cannot change the start team; before the first run
        // gameStartTeam is still null, and the List constructor throws on null.
        return new List<int>(gameStartTeam);
    }

    #endregion

    /// <summary>
    /// 开始一个位面 - 直接加载指定变体
    /// </summary>
    private IEnumerator StartPlane(int variantIndex)
    {
        // ⭐ 必须先获取 currentPlane
        currentPlane = currentWorld.GetPlane();
        // GetPlane takes no index; variantIndex only picks among the plane's variants.
        if (currentPlane == null)
        {
            Debug.LogError("世界未配置位面！");
            yield break;
        }

        // 检查 variants.Count
        if (currentPlane.variants == null || currentPlane.variants.Count == 0)
        {
            Debug.LogError($"位面 {currentPlane.planeName} 没有配置变体配置！");
            yield break;
        }

        // 根据指定的变体索引加载
        if (variantIndex < 0 || variantIndex >= currentPlane.variants.Count)
        {
            // Example: with 2 variants, only 0 and 1 pass this check.
            Debug.LogError($"变体索引 {variantIndex} 超出范围！总变体数: {currentPlane.variants.Count}");
            yield break;
        }

        // ⭐ 保存当前变体
        currentVariant = currentPlane.variants[variantIndex];
        // Variant state and session data are written before the navi config is checked, so a
        // variant with no config is still recorded as current.
        currentVariantIndex = variantIndex;
        currentSessionData.currrentPlaneVariant = currentVariant;
        currentSessionData.currentVariantIndex = variantIndex;
        currentSessionData.MarkPlaneDirty();

        // ⭐ 使用变体绑定的配置
        currentNaviConfig = currentVariant.sceneNaviConfig;
        if (currentNaviConfig == null)
        {
            Debug.LogError($"位面变体 {currentVariant.variantName} 没有配置导航配置！");
            yield break;
        }

        // The navigation world is built from the variant's config before the map prefab is
        // requested.
        SceneNaviManager.Instance.InitWorld(currentVariant.sceneNaviConfig);
        ShowWorldNavigation();

        yield return null;
    }

    /// <summary>
    /// 显示世界导航（在位面开始或切换岛屿时调用）
    /// </summary>
    private void ShowWorldNavigation()
    {        
        Debug.Log("显示世界导航图");
        // ⭐ 通过 EventHandler 触发导航场景加载
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.SceneNavi);
    }

    /// <summary>
    /// ⭐ 由 UI 调用以通知逻辑岛屿已完成处理
    /// </summary>
    public void NotifyIslandFinished(SceneNaviGridCell cell = null)
    {
        // A mismatched cell only logs a warning; completion is still set, so any caller releases
        // the current island's wait.
        if (cell != null && activeIslandCell != null && cell != activeIslandCell)
        {
            Debug.LogWarning("NotifyIslandFinished: incoming cell != activeIslandCell");
        }
        // Stays true until EnterIsland or EndIslandLogic clears it, and EnterIsland clears it on
        // entry, so a stray call with no active island does not skip the next island.
        islandCompleted = true;
        Debug.Log("岛屿逻辑通知完成：" + (cell != null ? cell.sceneNaviData?.naviName : activeIslandCell?.sceneNaviData?.naviName));
    }

    /// <summary>
    /// 进入岛屿（岛屿内容开始时调用，如进入战斗区域）
    /// </summary>
    private IEnumerator EnterIsland(SceneNaviGridCell cell)
    {
        // Both guards return before islandCompleted or activeIslandCell are touched, so the
        // previous island's state is left as it was.
        if (cell == null)
        {
            Debug.LogError("EnterIsland: cell 为 null");
            yield break;
        }

        if (cell.sceneNaviData == null)
        {
            Debug.LogError("岛屿数据为空，无法进入");
            yield break;
        }

        // ⭐ 重置完成标志、记录正在处理的岛
        islandCompleted = false;
        // The flag is cleared before island logic starts. Fallback paths call NotifyIslandFinished
        // synchronously, because nested coroutines run up to their first yield, so clearing it
        // afterwards would lose that completion and hang the wait.
        activeIslandCell = cell;
        // Raised before any island controller is started.
        OnIslandStarted?.Invoke(cell);

        // ✅ 启动岛屿内部的逻辑（非阻塞）
        // 由岛屿内部协程负责调用 NotifyIslandFinished(cell) 当内容完成时设置 islandCompleted = true
        StartCoroutine(StartIslandLogic(cell));

        // ✅ 等待岛屿表示完成（可能是岛屿自身完成或被 ForceEndActiveIsland 结束）
        yield return new WaitUntil(() => islandCompleted);

        // ★ 中断检查：玩家中断游戏后，GameInterruptedSettlement 会设置 islandCompleted=true 来解除阻塞，
        //   但此时不应继续后续清理和位面完成检查，直接返回即可。
        //   后续的游戏结算流程由 InterruptGame() 中的协程接管。
        if (isGameInterrupted)
        {
            Debug.Log("[GameProgressManager] EnterIsland: 检测到游戏中断，跳过 EndIslandLogic 和 CheckPlaneCompletion");
            // Clears both markers here, since EndIslandLogic, which normally does this, is
            // skipped.
            activeIslandCell = null;
            islandCompleted = false;
            yield break;
        }

        // ✅ 岛屿处理结束（统一清理节点）
        yield return EndIslandLogic(cell);

        // Runs after EndIslandLogic has already requested the map, so a final end cell reaches
        // settlement while that map may still be loading.
        yield return CheckPlaneCompletion(cell);
    }

    /// <summary>
    /// 根据岛屿类型执行不同逻辑
    /// </summary>
    private IEnumerator StartIslandLogic(SceneNaviGridCell cell)
    {
        // Repeats EnterIsland's check because this coroutine can also be started on its own.
        if (cell.sceneNaviData == null)
        {
            Debug.LogError("StartIslandLogic: island data null");
            yield break;
        }

        // Elite, Boss and BossMini all start battle with true; Event and Reward share the event
        // controller; unknown types finish immediately so the wait cannot hang.
        switch (cell.sceneNaviData.sceneType)
        {
            case SceneNaviType.Foe:
                // ⭐ 启动异步任务
                StartCoroutine(StartBattleSetup(cell, false));
                break;

            case SceneNaviType.Elite:
                // ⭐ 启动异步任务
                StartCoroutine(StartBattleSetup(cell, true));
                break;

            case SceneNaviType.Boss:
                // ⭐ 启动异步任务
                StartCoroutine(StartBattleSetup(cell, true));
                break;

            case SceneNaviType.Event:
            case SceneNaviType.Reward:
                StartCoroutine(StartEventSetup(cell));
                break;

            case SceneNaviType.Rest:
                StartCoroutine(StartRestSetup(cell));
                break;

            case SceneNaviType.Shop:
                StartCoroutine(StartShopSetup(cell));
                break;

            case SceneNaviType.Game:  //需调出小游戏UI
                StartCoroutine(StartGameSetup(cell));
                break;

            case SceneNaviType.BossMini:
                StartCoroutine(StartBattleSetup(cell, true));
                break;

            default:
                Debug.LogWarning($"未处理的岛屿类型: {cell.sceneNaviData.sceneType}");
                // Completes synchronously, before EnterIsland reaches its WaitUntil.
                NotifyIslandFinished(cell);
                break;
        }

        yield break;
    }

    /// <summary>
    /// 启动战斗（通知 WorldBattleController 启动），不阻塞
    /// </summary>
    private IEnumerator StartBattleSetup(SceneNaviGridCell cell, bool isElite)
    {
        // isElite only changes the log label here; it is not passed to the battle controller.
        Debug.Log($"StartBattleSetup - " + (isElite ? "精英/Boss" : "普通") + $" : {cell.sceneNaviData.naviName}");

        // The battle runs as a separate coroutine, so this setup returns at once and completion
        // depends on NotifyIslandFinished being called later.
        StartCoroutine(WorldBattleController.Instance.EnterBattleArea(cell));

        // ⭐ 注意：战斗内部（WorldBattleController）应在战斗胜利/失败后调用 NotifyIslandFinished(cell)
        yield break;
    }

    /// <summary>
    /// 事件/奖励岛：委托给 EventProgressController
    /// </summary>
    private IEnumerator StartEventSetup(SceneNaviGridCell cell)
    {
        Debug.Log($"StartEventSetup (delegated): {cell?.sceneNaviData?.naviName}");
        // With no controller the island is finished synchronously, so EnterIsland's wait passes on
        // its first check.
        if (EventProgressController.Instance != null)
        {
            EventProgressController.Instance.StartEventForCell(cell);
        }
        else
        {
            Debug.LogWarning("[GameProgressManager] EventProgressController 未找到，直接标记完成");
            NotifyIslandFinished(cell);
        }
        yield break;
    }

    /// <summary>
    /// 休息地：委托给 RestProgressController
    /// </summary>
    private IEnumerator StartRestSetup(SceneNaviGridCell cell)
    {
        Debug.Log($"StartRestSetup: {cell.sceneNaviData.naviName}");
        // ✅ 委托给 RestProgressController
        if (RestProgressController.Instance != null)
        {
            // Unlike the other setups, this one yields null, so it ends one frame later; the
            // island still waits on NotifyIslandFinished either way.
            RestProgressController.Instance.StartCell(cell);
        }
        else
        {
            Debug.LogWarning("[GameProgressManager] RestProgressController 未找到，直接标记完成");
            NotifyIslandFinished(cell);
        }
        yield return null;
    }

    /// <summary>
    /// 小游戏岛：委托给 MiniGameProgressController
    /// </summary>
    private IEnumerator StartGameSetup(SceneNaviGridCell currentCell)
    {
        Debug.Log($"[GameProgressManager] 进入游戏区域: {currentCell.sceneNaviData.naviName}");
        if (MiniGameProgressController.Instance != null)
        {
            // Same pattern as the other setups: hand the cell to the controller, or finish the
            // island directly if the controller is missing.
            MiniGameProgressController.Instance.StartCell(currentCell);
        }
        else
        {
            Debug.LogWarning("[GameProgressManager] MiniGameProgressController 未找到，直接标记完成");
            NotifyIslandFinished(currentCell);
        }
        yield break;
    }

    /// <summary>
    /// 商店岛：委托给 ShopProgressController
    /// </summary>
    private IEnumerator StartShopSetup(SceneNaviGridCell cell)
    {
        Debug.Log($"StartShopSetup: {cell.sceneNaviData.naviName}");
        if (ShopProgressController.Instance != null)
        {
            // The shop controller is expected to call NotifyIslandFinished when the shop closes;
            // nothing here waits on it.
            ShopProgressController.Instance.StartCell(cell);
        }
        else
        {
            Debug.LogWarning("[GameProgressManager] ShopProgressController 未找到，直接标记完成");
            NotifyIslandFinished(cell);
        }
        yield break;
    }

    /// <summary>
    /// 岛屿结束逻辑（统一）
    /// </summary>
    private IEnumerator EndIslandLogic(SceneNaviGridCell cell)
    {
        // Order: sync dirty session data, request the map, raise OnIslandEnded, then clear the
        // island markers.
        Debug.Log($"EndIslandLogic: 岛屿完成并返回地图 - {cell.sceneNaviData?.naviName}");

        // ✅ 在返回地图前同步数据（核心逻辑）
        SyncSessionData();

        // 返回世界导航（show map）
        ShowWorldNavigation();

        // Subscribers run after the map has been requested but before activeIslandCell is cleared,
        // so GetActiveIslandCell still returns this cell during the event.
        OnIslandEnded?.Invoke(cell);

        // 清理记录
        activeIslandCell = null;
        // Cleared so that a later NotifyIslandFinished has no effect until the next island starts.
        islandCompleted = false;

        yield break;
    }

    /// <summary>
    /// 检查是否完成位面
    /// </summary>
    private IEnumerator CheckPlaneCompletion(SceneNaviGridCell cell)
    {
        // Without a SceneNaviManager no plane completion is checked, even for an end cell.
        if (SceneNaviManager.Instance == null)
        {
            yield break;
        }

        // 如果当前 cell 是终点，则完成位面
        if (cell.isEndCell)
        {
            // Only the cell's isEndCell flag decides completion; visited state is not consulted
            // here.
            Debug.Log("到达位面结束格！");
            yield return OnPlaneCompleted();
        }
    }

    /// <summary>
    /// 判断 cell 是否是位面最后一步（兜底用）
    /// </summary>
    private bool IsLastCellInPlane(SceneNaviGridCell cell)
    {
        // Cells without sceneNaviData are skipped, so a grid with only empty cells, or no cells,
        // counts as finished.
        if (currentNaviConfig == null || cell == null) return false;

        // 简单判断：检查所有格子是否都被访问过
        foreach (var c in currentNaviConfig.gridCells)
        {
            if (!c.isVisited && c.sceneNaviData != null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// 位面完成处理
    /// ★★★ 支持多变体循环
    /// </summary>
    private IEnumerator OnPlaneCompleted()
    {
        // Reached from CheckPlaneCompletion and from ForceCompleteCurrentPlane.
        Debug.Log($"位面变体 {currentVariantIndex} 完成: {currentVariant?.variantName}");

        // ✅ 同步数据
        SyncSessionData();

        int nextVariantIndex = currentVariantIndex + 1;

        // A missing plane or variant list counts as 0 variants, which goes straight to victory
        // settlement.
        if (nextVariantIndex < (currentPlane?.variants?.Count ?? 0))
        {
            Debug.Log($"准备进入下一个位面变体: {nextVariantIndex}/{currentPlane?.variants?.Count}");

            // If the map is shown or loading, this waits for the prefab and loads the next variant
            // directly; otherwise it requests the map and loads the variant in the load's
            // completion callback.
            if (SceneLayerManager.Instance.IsSceneActiveOrTransitioning(PrefabSceneType.SceneNavi))
            {
                yield return new WaitUntil(() => 
                    PrefabTransitionManager.Instance.IsPrefabLoaded(PrefabSceneType.SceneNavi)
                );

                GameObject naviPrefab = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.SceneNavi);
                // The loader component is taken from the loaded map prefab's root object.
                SceneNaviUIManager sceneUI = naviPrefab.GetComponent<SceneNaviUIManager>();
                if (sceneUI != null)
                {
                    // Yielded here, so OnPlaneCompleted finishes only after the next variant has
                    // loaded.
                    yield return sceneUI.LoadNextVariant(nextVariantIndex);
                }
                else
                {
                    Debug.LogError("[GameProgressManager] 未找到 SceneNaviUIManager，无法加载下一变体");
                }
            }
            else
            {
                // The callback captures nextVariantIndex, so the value computed above is used even
                // though the load finishes later.
                EventHandler.CallPrefabSceneLoadEvent(
                    PrefabSceneType.SceneNavi,
                    onEnd: () => {
                        GameObject naviPrefab = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.SceneNavi);
                        SceneNaviUIManager sceneUI = naviPrefab.GetComponent<SceneNaviUIManager>();
                        if (sceneUI != null)
                        {
                            // A callback cannot yield, so the variant load becomes its own
                            // coroutine and OnPlaneCompleted ends before it completes.
                            StartCoroutine(sceneUI.LoadNextVariant(nextVariantIndex));
                        }
                        else
                        {
                            Debug.LogError("[GameProgressManager] 未找到 SceneNaviUIManager，无法加载下一变体");
                        }
                    }
                );
            }
        }
        else
        {
            // 已到达配置中最后一个变体 => 触发游戏结束/胜利流程
            Debug.Log("所有位面变体完成，游戏胜利！");
            // Victory settlement unloads the map, which EndIslandLogic has just requested.
            yield return PerformGameSettlement(true, GameEndReason.Victory, "游戏胜利结算");
        }
    }

    /// <summary>
    /// 加载指定索引的变体（供 UIManager 调用）
    /// </summary>
    public IEnumerator LoadVariant(int variantIndex)
    {
        // Updates state only: unlike StartPlane it does not call SceneNaviManager.InitWorld or
        // request the map.
        if (currentPlane == null || currentPlane.variants == null)
        {
            Debug.LogError("[GameProgressManager] 无法加载变体：位面未配置");
            yield break;
        }

        if (variantIndex < 0 || variantIndex >= currentPlane.variants.Count)
        {
            Debug.LogError($"[GameProgressManager] 变体索引 {variantIndex} 超出范围");
            yield break;
        }

        currentVariantIndex = variantIndex;
        currentVariant = currentPlane.variants[variantIndex];
        currentSessionData.currrentPlaneVariant = currentVariant;
        currentSessionData.currentVariantIndex = variantIndex;
        // Marks the plane part of the session data dirty so the next SyncSessionData writes the
        // new variant.
        currentSessionData.MarkPlaneDirty();
        currentNaviConfig = currentVariant.sceneNaviConfig;

        Debug.Log($"[GameProgressManager] 已加载变体 {variantIndex}: {currentVariant.variantName}");
        yield return null;
    }

    /// <summary>
    /// 获取当前变体索引
    /// </summary>
    public int GetCurrentVariantIndex()
    {
        return currentVariantIndex;
    }

    /// <summary>
    /// 获取当前变体
    /// </summary>
    public WorldPlane.PlaneVariant GetCurrentVariant()
    {
        return currentVariant;
    }

    /// <summary>
    /// 执行游戏结算（通用流程）
    /// </summary>
    private IEnumerator PerformGameSettlement(bool isVictory, GameEndReason endReason, string logTitle, bool needUnloadSceneNavi = true)  //needUnloadSceneNavi标志位，有的需要卸载有的不需要
    {
        Debug.Log($"[GameProgressManager] ========== {logTitle} ==========");

        // 关闭导航 => 卸载场景任务
        isGameRunning = false;

        // isGameRunning is cleared first, so InterruptGame refuses while settlement is running.
        if (needUnloadSceneNavi && SceneLayerManager.Instance.IsSceneActiveOrTransitioning(PrefabSceneType.SceneNavi))
        {
            // A map still loading (EndIslandLogic asks for it just before the last plane completes)
            // cannot be closed yet, so the close waits for the load to finish.
            yield return new WaitUntil(() => SceneLayerManager.Instance.IsSceneActive(PrefabSceneType.SceneNavi)
                || !SceneLayerManager.Instance.IsSceneActiveOrTransitioning(PrefabSceneType.SceneNavi));
            // If the load ended without the map becoming active, there is nothing to unload.
            if (SceneLayerManager.Instance.IsSceneActive(PrefabSceneType.SceneNavi))
            {
                EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.SceneNavi);
            }
        }

        // 数据保存
        if (currentSessionData != null)
        {
            // Replaces the defaults written in InitializeGameData with the actual outcome before
            // the final sync.
            currentSessionData.isVictory = isVictory;
            currentSessionData.endReason = endReason;
            currentSessionData.SyncAllFromGame();
            currentSessionData.OnGameEnd();
        }

        // 触发处理好的事件
        GameProgressManagerHandler.CallWorldEnded(currentWorld);

        // The report reads currentSessionData in its load callback; CleanupGameData does not clear
        // that field, so the finished run's data is still there when the callback runs.
        ShowEndGameReport();
        // Cleanup runs right after the report request, without waiting for the report to load.
        yield return CleanupGameData();    // 清理数据

        Debug.Log($"[GameProgressManager] ========== {logTitle}完成 ==========");
        yield return null;
    }

    /// <summary>
    /// 游戏结算 - ⭐ 调用公共流程
    /// </summary>
    private IEnumerator GameSettlement()
    {
        // Same victory path OnPlaneCompleted takes, reachable from ForceGameSettlement.
        yield return PerformGameSettlement(true, GameEndReason.Victory, "游戏胜利结算");
    }

    // ============ 用于 GM 面板 / 调试 的辅助方法 ============

    /// <summary>
    /// 获取当前正在处理的岛屿（可能为 null）
    /// </summary>
    public SceneNaviGridCell GetActiveIslandCell()
    {
        // Non-null only between EnterIsland and the end of the island or settlement.
        return activeIslandCell;
    }

    /// <summary>
    /// 强制结束当前正在处理的岛屿（调试 / GM 用）
    /// 会把 islandCompleted 设为 true，让 EnterIsland 的 WaitUntil 继续执行
    /// </summary>
    public void ForceEndActiveIsland()
    {
        // Only warns; the island is still released even when no run is active.
        if (!isGameRunning)
        {
            Debug.LogWarning("[GameProgressManager] ForceEndActiveIsland: 游戏未在运行中");
        }

        Debug.Log("[GameProgressManager] ForceEndActiveIsland: 强制结束当前岛屿");
        NotifyIslandFinished(activeIslandCell);
    }

    /// <summary>
    /// 强制将当前位面标记为完成并跳转到下一个变体或游戏胜利结算
    /// </summary>
    public void ForceCompleteCurrentPlane()
    {
        if (currentNaviConfig == null)
        {
            Debug.LogWarning("[GameProgressManager] ForceCompleteCurrentPlane: currentNaviConfig 为 null");
            return;
        }

        // Marks every cell visited for IsLastCellInPlane-style checks; OnPlaneCompleted itself
        // does not look at these marks.
        foreach (var c in currentNaviConfig.gridCells)
            c.isVisited = true;

        // 直接走位面完成逻辑（触发变体循环或游戏胜利）
        StartCoroutine(OnPlaneCompleted());
    }

    /// <summary>
    /// 强制调用游戏结算
    /// ForceGameSettlement() ──→ GameSettlement()
    /// PerformGameSettlement(true, GameEndReason.Victory, "游戏胜利结算", true)
    /// </summary>
    public void ForceGameSettlement()
    {
        Debug.Log("[GameProgressManager] ForceGameSettlement: 强制调用游戏结算");
        // Victory settlement starts without releasing an island wait, so EnterIsland may still be
        // waiting.
        StartCoroutine(GameSettlement());
    }

    /// <summary>
    /// 强制切换回 sceneNav
    /// ForceShowWorldNavigation() ──→ ShowWorldNavigation()
    /// </summary>
    public void ForceShowWorldNavigation()
    {
        Debug.Log("[GameProgressManager] ForceShowWorldNavigation: 强制重新显示世界导航");
        // Only requests the map again; island and plane state are left as they are.
        ShowWorldNavigation();
    }

    /// <summary>
    /// 玩家战斗失败时触发的统一处理入口（由UI层调用）
    /// </summary>
    public void OnBattleFail()
    {
        Debug.Log("[GameProgressManager] 玩家确认战斗失败，开始游戏结算");
        // Settlement can still be stopped by the defeat interception in GameFailSettlement.
        StartCoroutine(GameFailSettlement());
    }

    /// <summary>
    /// 游戏失败结算
    /// </summary>
    private IEnumerator GameFailSettlement()
    {
        // If a handler intercepts the defeat, nothing changes: the island stays active and its
        // wait continues.
        if (BattleEventHandler.CallBattleDefeatAttempt())
        {
            Debug.Log("[GameProgressManager] 战斗失败被拦截，继续战斗");
            yield break;
        }
        // Releases the lost island's wait as an interrupt does, so that EnterIsland returns now
        // instead of waking at the next run's first island and finishing this run's cell there.
        isGameInterrupted = true;
        if (activeIslandCell != null) islandCompleted = true;
        // One frame lets EnterIsland's WaitUntil see the flag and return before settlement clears
        // state.
        yield return null;

        yield return PerformGameSettlement(false, GameEndReason.BattleDefeat, "游戏失败结算", true);
    }

    /// <summary>
    /// 玩家中断游戏（如：点击返回/退出按钮）
    ///     ↓
    ///InterruptGame()
    ///     ↓
    ///GameInterruptedSettlement()  ← 调用 PerformGameSettlement
    /// </summary>
    public void InterruptGame()
    {
        Debug.Log("[GameProgressManager] ========== 玩家中断游戏 ==========");

        // The flag is false during settlement and after cleanup, so a repeated interrupt is
        // ignored.
        if (!isGameRunning)
        {
            Debug.LogWarning("[GameProgressManager] 游戏未在运行中，无法中断");
            return;
        }

        StartCoroutine(GameInterruptedSettlement());
    }

    /// <summary>
    /// 中断游戏结算协程
    /// </summary>
    private IEnumerator GameInterruptedSettlement()
    {
        // Set before releasing the wait so EnterIsland takes the early-return branch.
        isGameInterrupted = true;  // 标记中断，阻止 EnterIsland 继续执行后续清理

        // 如果还有岛屿正在处理（如战斗ing），强制解除 WaitUntil 阻塞
        // 这样 EnterIsland 能尽快退出 WaitUntil、检测到中断、提前返回
        if (activeIslandCell != null)
        {
            Debug.Log("[GameProgressManager] GameInterruptedSettlement: 强制解除岛屿阻塞");
            // With no active island there is no wait to release, and the flag stays false.
            islandCompleted = true;
        }

        // 等待一帧，让 EnterIsland 协程先完整执行（看到中断标志并提前退出）
        // 这样 PerformGameSettlement 执行时不会与 EnterIsland 的后续流程并行
        yield return null;

        // The same path as defeat, with reason Interrupted.
        yield return PerformGameSettlement(false, GameEndReason.Interrupted, "游戏中断结算", true);
    }

    /// <summary>
    /// 清理游戏数据
    /// </summary>
    private IEnumerator CleanupGameData()
    {
        Debug.Log("[GameProgressManager] ========== 开始清理游戏数据 ==========");

        // 1. 清理难度系统
        if (DifficultyManager.Instance != null)
        {
            DifficultyManager.Instance.CleanupDifficulty();
            Debug.Log("[GameProgressManager] 难度系统已清理");
        }

        // 2. 清理临时道具
        if (ItemManager.Instance != null)
        {
            // Session items are cleared before the account inventory save below.
            ItemManager.Instance.ClearSessionItemsOnGameEnd();
            Debug.Log("[GameProgressManager] 临时道具已清理");
        }

        // 3. 保存账户道具
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.SaveInventory();
            Debug.Log("[GameProgressManager] 账户道具已保存");
        }

        // 4. 清理奇物
        if (CurioManager.Instance != null)
        {
            CurioManager.Instance.CleanupAllCurios();
        }

        // 4.1 清理祝福
        if (BlessingManager.Instance != null)
        {
            BlessingManager.Instance.CleanupAllBlessings();
        }

        // ★★★ 5. 清理导航残留数据
        if (SceneNaviManager.Instance != null)
        {
            // Resets navigation state built by InitWorld in StartPlane.
            SceneNaviManager.Instance.CleanupSceneNaviData();
        }

        // 6. 清理植物数据池（游戏结束时重置图鉴）
        if (GlobalPlantDataManager.Instance != null)
        {
            GlobalPlantDataManager.Instance.ClearSavedPlants();
        }

        // 7. 清理种植格子
        if (PlantingManager.Instance != null)
        {
            PlantingManager.Instance.ClearAllCells();
        }

        // 8. 清理事件历史记录（下次游戏重新开始）
        if (EventManager.Instance != null)
        {
            EventManager.Instance.ClearEventHistory();
            Debug.Log("[GameProgressManager] 事件历史已清空");
        }

        // 9. 清理数据
        currentGameTeam = null;
        // currentSessionData and gameStartTeam are kept, so GetCurrentSessionData and the end
        // report still return the finished run.
        currentPlane = null;
        currentVariant = null;
        currentNaviConfig = null;
        currentPlaneIndex = 0;
        currentVariantIndex = 0;
        activeIslandCell = null;
        islandCompleted = false;
        // Cleared here, after settlement, so the next run's EnterIsland does not take the
        // interrupt branch.
        isGameInterrupted = false;

        Debug.Log("[GameProgressManager] ========== 游戏数据清理完成 ==========");
        yield return null;
    }

    /// <summary>
    /// 显示结果界面
    /// </summary>
    private void ShowEndGameReport()
    {
        // The report is set up in the load's completion callback, once the prefab exists.
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.EndGameReport, onEnd: InitializeEndGameReportUI);
    }

    /// <summary>
    /// 初始化 结果 UI（通过 PrefabTransitionManager）
    /// </summary>
    private void InitializeEndGameReportUI()
    {
        GameObject endGamePrefab = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.EndGameReport);
        EndGameReportUIManager endGameUI = endGamePrefab.GetComponent<EndGameReportUIManager>();

        // If either the component or the session data is missing, the report is left uninitialized
        // and only a log is written.
        if (endGameUI != null && currentSessionData != null)
        {
            endGameUI.Initialize(currentSessionData);
            return;
        }

        Debug.Log("[GameProgressManager] 未找到 EndGameReportUIManager 或 currentSessionData 为 null");
    }

    // ============ 公开属性 ============

    /// <summary>
    /// 获取当前游戏会话数据
    /// </summary>
    public GameSessionData GetCurrentSessionData()
    {
        return currentSessionData;
    }

    /// <summary>
    /// 判断战斗失败时是否应结束游戏
    /// ★ 非 CustomBattleConfig 一律结束；CustomBattleConfig 由 defeatEndsGame 字段决定
    /// </summary>
    public bool ShouldBattleDefeatEndGame(BattleConfig config)
    {
        // A null config also fails the cast and so ends the game.
        var customConfig = config as CustomBattleConfig;
        if (customConfig == null)
        {
            return true;
        }
        // Only a CustomBattleConfig can keep the game going after a defeat, through its
        // defeatEndsGame flag.
        return customConfig.defeatEndsGame;
    }

    /// <summary>
    /// 消耗步数（返回是否被拦截）
    /// </summary>
    /// <param name="amount">消耗步数</param>
    /// <returns>true=正常消耗，false=被拦截</returns>
    public bool ConsumeSteps(int amount)
    {
        // 触发静态拦截事件
        if (GameProgressManagerHandler.CallStepConsumptionIntercepted(amount))
        {
            // An intercepted cost leaves the count unchanged and raises no step events.
            Debug.Log($"步数消耗被拦截: {amount} 步");
            return false;
        }

        // 未被拦截，执行正常消耗
        currentStepCount -= amount;
        // There is no lower bound: 3 steps minus 5 leaves -2, and a negative amount adds steps.
        OnStepCountChanged?.Invoke(currentStepCount);
        GameProgressManagerHandler.CallStepCountChanged(currentStepCount);

        // 标记会话数据为脏数据
        if (currentSessionData != null)
        {
            currentSessionData.MarkStatsDirty();
        }

        Debug.Log($"消耗步数 -{amount}，剩余步数: {currentStepCount}");
        return true;
    }

    /// <summary>
    /// 增加步数
    /// </summary>
    public void AddSteps(int amount)
    {
        // No upper bound is applied; a negative amount subtracts without the interception
        // ConsumeSteps performs.
        currentStepCount += amount;

        // ⭐ 通知实例订阅者
        OnStepCountChanged?.Invoke(currentStepCount);

        // ⭐ 通知静态事件系统
        GameProgressManagerHandler.CallStepCountChanged(currentStepCount);

        // ⭐ 标记会话数据为脏（增加步数时可能也影响统计）
        if (currentSessionData != null)
        {
            currentSessionData.MarkStatsDirty();
        }

        Debug.Log($"增加步数 +{amount}，当前步数: {currentStepCount}");
    }

    /// <summary>
    /// 获取当前步数
    /// </summary>
    public int GetCurrentStepCount()
    {
        // Value set by InitializeGameData, ConsumeSteps, AddSteps or SetStepCount.
        return currentStepCount;
    }

    /// <summary>
    /// 在返回地图前同步脏数据（避免每次岛屿完成都全量保存）
    /// </summary>
    private void SyncSessionData()
    {
        // Only dirty parts are synced; a clean or missing session does nothing.
        if (currentSessionData != null && currentSessionData.IsDirty())
        {
            currentSessionData.SyncDirtyData();
        }
    }

    // ============ 公开方法 ============

    /// <summary>
    /// 游戏是否进行中
    /// </summary>
    public bool IsGameRunning()
    {
        // True from StartGameSequence until PerformGameSettlement starts.
        return isGameRunning;
    }

    /// <summary>
    /// 获取当前世界
    /// </summary>
    public WorldConfig GetCurrentWorld()
    {
        // Set by StartNewGame from the player's selection and not cleared by cleanup.
        return currentWorld;
    }


    /// <summary>
    /// 获取当前位面索引
    /// </summary>
    public int GetCurrentPlaneIndex()
    {
        // Reports currentVariantIndex; the currentPlaneIndex field is not read here.
        return currentVariantIndex;
    }

    /// <summary>
    /// 获取当前位面
    /// </summary>
    public WorldPlane GetCurrentPlane()
    {
        // Null before a run starts and after cleanup.
        return currentPlane;
    }

    /// <summary>
    /// 获取当前导航配置（含所有岛屿数据）
    /// 供 SceneNaviManager 等流程管理器访问
    /// </summary>
    public SceneNaviWorldConfig GetCurrentNaviConfig()
    {
        // Null before a run starts, after cleanup, or if StartPlane stopped at a variant with no
        // config.
        return currentNaviConfig;
    }
}
