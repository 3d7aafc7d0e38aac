/*
 * Collects state from several singleton managers (seeds, the navigation grid, blessings, curios,
 * session items and step count) into one GameSessionSaveData, stores it in the current save slot,
 * and later pushes it back into the same managers. SaveCurrentSession and LoadSession guard each
 * other with the isSaving and isLoadingSave flags, which are cleared in finally blocks, so a save
 * asked for during a load, or a load asked for during a save, is skipped. A remembered cell
 * position turns repeated saves on the same cell into no-ops unless forceOverwrite is set; loading
 * and clearing both reset that position. hasValidSave caches whether the slot holds session data
 * and is updated by Start, save, load and clear.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 奇物运行时状态
/// </summary>
[System.Serializable]
public class CurioRuntimeState
{
    /// <summary>
    /// The asset name of an owned curio; on restore it is looked up by this name in
    /// CurioManager.AllCurioCollections, and a name with no match is logged and skipped.
    /// </summary>
    public string curioName;
    public bool isActive;
    /// <summary>
    /// Remaining uses, written back to the curio as the last restore step so that activation cannot
    /// leave a different count behind.
    /// </summary>
    public int currentUsageCount;
}

/// <summary>
/// 游戏会话存档管理器 - 集中管理单存档保存和恢复
/// </summary>
public class GameSessionSaveManager : Singleton<GameSessionSaveManager>
{
    private const string SESSION_SAVE_KEY = "GameSessionData";

    /// <summary>
    /// True only while LoadSession runs; SaveCurrentSession drops any request made during that
    /// time.
    /// </summary>
    private bool isLoadingSave = false;
    private bool isSaving = false;
    /// <summary>
    /// Cached answer for HasValidSave; it reflects the slot only as of the last check, save, failed
    /// load or clear, not live slot contents.
    /// </summary>
    private bool hasValidSave = false;

    protected override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        // If SaveSystem.Instance is still null here, hasValidSave stays false until a later save
        // succeeds.
        CheckForExistingSave();
    }

    /// <summary>
    /// 检查当前存档槽位是否有存档
    /// </summary>
    private void CheckForExistingSave()
    {
        if (SaveSystem.Instance == null) return;

        SaveSlot slot = SaveSystem.Instance.gameProgress.GetCurrentSlot();
        if (slot != null)
        {
            // With no current slot this is not reached, and hasValidSave keeps its previous value.
            hasValidSave = slot.HasGameData<GameSessionSaveData>();
            Debug.Log($"[GameSessionSaveManager] 存档检查: {(hasValidSave ? "发现有效存档" : "无存档")}");
        }
    }

    /// <summary>
    /// 检查是否有可继续的存档
    /// </summary>
    public bool HasValidSave() => hasValidSave;

    /// <summary>
    /// 是否正在加载存档
    /// </summary>
    public bool IsLoadingSave() => isLoadingSave;

    /// <summary>
    /// 是否正在保存
    /// </summary>
    public bool IsSaving() => isSaving;

    /// <summary>
    /// 保存当前游戏会话
    /// </summary>
    public void SaveCurrentSession(bool forceOverwrite = false)
    {
        // The load guard comes first, so no save is written while RestoreSaveData is partway
        // through applying old state.
        if (isLoadingSave)
        {
            Debug.LogWarning("[GameSessionSaveManager] 正在加载存档，跳过保存");
            return;
        }

        if (isSaving)
        {
            Debug.LogWarning("[GameSessionSaveManager] 正在保存中，跳过重复保存");
            return;
        }

        // 防止同一个格子的重复保存
        if (!forceOverwrite && SceneNaviManager.Instance != null && SceneNaviManager.Instance.currentCell != null)
        {
            // The cell's q and r are packed into a Vector2Int so they can be compared with
            // lastSavedCellPosition in one step.
            Vector2Int currentCellPos = new Vector2Int(SceneNaviManager.Instance.currentCell.q, SceneNaviManager.Instance.currentCell.r);
            if (currentCellPos == lastSavedCellPosition)
            {
                Debug.Log("[GameSessionSaveManager] 同一格子已保存，跳过重复保存");
                return;
            }
            // The position is recorded before the save is attempted, so if the save then throws or
            // finds no slot, a retry on the same cell is still skipped unless forceOverwrite is
            // true. A forced save leaves the position unchanged, so the log below can show an
            // older cell.
            lastSavedCellPosition = currentCellPos;
        }

        try
        {
            // Set inside the try so the finally block always clears it, including after an
            // exception.
            isSaving = true;

            // 创建存档数据
            GameSessionSaveData saveData = CreateSaveData();

            // 保存到当前存档槽位的game_data中
            SaveSlot slot = SaveSystem.Instance.gameProgress.GetCurrentSlot();
            // With no current slot nothing is written and hasValidSave is left unchanged, with no
            // warning logged.
            if (slot != null)
            {
                slot.SaveGameData(saveData);
                // The slot data is updated first and SaveGameProgress is called afterwards, so the
                // new session entry is part of what the save system writes.
                SaveSystem.Instance.SaveGameProgress();

                hasValidSave = true;

                Debug.Log($"[GameSessionSaveManager] 游戏会话已保存: {saveData.saveDate} at ({lastSavedCellPosition.x}, {lastSavedCellPosition.y})");
            }
        }
        catch (System.Exception e)
        {
            // Exceptions are logged and swallowed; callers get no return value or exception to
            // tell them the save failed.
            Debug.LogError($"[GameSessionSaveManager] 保存失败: {e.Message}\n{e.StackTrace}");
        }
        finally
        {
            isSaving = false;
        }
    }

    /// <summary>
    /// 从存档加载游戏会话
    /// </summary>
    public bool LoadSession()
    {
        // Returns false for every guard, missing data, null data or exception; it returns true
        // only after RestoreSaveData has run all six steps.
        if (isLoadingSave)
        {
            Debug.LogWarning("[GameSessionSaveManager] 已在加载中");
            return false;
        }

        if (isSaving)
        {
            Debug.LogWarning("[GameSessionSaveManager] 正在保存，无法加载");
            return false;
        }

        SaveSlot slot = SaveSystem.Instance.gameProgress.GetCurrentSlot();
        // A missing slot or missing entry also corrects the cached hasValidSave to false.
        if (slot == null || !slot.HasGameData<GameSessionSaveData>())
        {
            Debug.LogWarning("[GameSessionSaveManager] 没有可用的存档");
            hasValidSave = false;
            return false;
        }

        try
        {
            // Set inside the try, so the early return on null data still passes through finally
            // and clears it.
            isLoadingSave = true;

            Debug.Log("[GameSessionSaveManager] ===== 开始加载存档 =====");

            // 加载存档数据
            GameSessionSaveData saveData = slot.LoadGameData<GameSessionSaveData>();
            if (saveData == null)
            {
                Debug.LogError("[GameSessionSaveManager] 存档数据加载失败");
                hasValidSave = false;
                return false;
            }

            // 恢复各系统状态
            RestoreSaveData(saveData);

            // 恢复 lastSavedCellPosition（避免自动保存重复）
            lastSavedCellPosition = new Vector2Int(saveData.naviData.currentCellQ, saveData.naviData.currentCellR);

            Debug.Log($"[GameSessionSaveManager] ===== 存档加载完成: {saveData.saveDate} =====");

            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[GameSessionSaveManager] 加载失败: {e.Message}\n{e.StackTrace}");
            return false;
        }
        finally
        {
            isLoadingSave = false;
        }
    }

    /// <summary>
    /// 清除当前会话存档
    /// </summary>
    public void ClearSessionSave()
    {
        SaveSlot slot = SaveSystem.Instance.gameProgress.GetCurrentSlot();
        // The entry is found by the type name of GameSessionSaveData; if it is absent, nothing is
        // written and lastSavedCellPosition is not reset.
        if (slot != null && slot.gameData.ContainsKey(typeof(GameSessionSaveData).Name))
        {
            slot.gameData.Remove(typeof(GameSessionSaveData).Name);
            SaveSystem.Instance.SaveGameProgress();
            hasValidSave = false;
            // 重置保存锁，允许下次正常保存
            lastSavedCellPosition = new Vector2Int(-999, -999);
            Debug.Log("[GameSessionSaveManager] 会话存档已清除");
        }
    }

    #region 数据收集

    /// <summary>
    /// Each Save helper fills one section of a fresh GameSessionSaveData. A helper whose manager is
    /// null returns early, leaving that section with whatever values the new object starts with.
    /// </summary>
    private GameSessionSaveData CreateSaveData()
    {
        Debug.Log("[GameSessionSaveManager] 开始创建存档数据...");

        GameSessionSaveData data = new GameSessionSaveData();

        // 收集种子系统数据
        Debug.Log("[GameSessionSaveManager] 保存种子系统...");
        SaveSeedManagerState(data.seedData);

        // 收集导航系统数据
        Debug.Log("[GameSessionSaveManager] 保存导航系统...");
        SaveSceneNaviState(data.naviData);

        // 收集祝福系统数据
        Debug.Log("[GameSessionSaveManager] 保存祝福系统...");
        SaveBlessingsState(data.blessingsData);

        // 收集奇物系统数据
        Debug.Log("[GameSessionSaveManager] 保存奇物系统...");
        SaveCuriosState(data.curiosData);

        // 收集物品系统数据（只保存临时物品）
        Debug.Log("[GameSessionSaveManager] 保存物品系统...");
        SaveSessionItems(data.sessionInventory);

        // 收集游戏进度数据
        Debug.Log("[GameSessionSaveManager] 保存游戏进度...");
        SaveGameProgress(data);

        Debug.Log("[GameSessionSaveManager] 存档数据创建完成");

        return data;
    }

    #endregion

    #region 数据恢复

    /// <summary>
    /// Seeds are restored first, as the existing note says, and the navigation step reset happens
    /// before RestoreGameProgress sets GameProgressManager's own step count.
    /// </summary>
    private void RestoreSaveData(GameSessionSaveData saveData)
    {
        // 1. 先恢复种子（随机数生成器依赖种子）
        Debug.Log("[GameSessionSaveManager] 1. 恢复种子系统...");
        RestoreSeedManagerState(saveData.seedData);

        // 2. 恢复导航地图状态
        Debug.Log("[GameSessionSaveManager] 2. 恢复地图状态...");
        RestoreSceneNaviState(saveData.naviData);

        // 3. 恢复祝福系统
        Debug.Log("[GameSessionSaveManager] 3. 恢复祝福系统...");
        RestoreBlessingsState(saveData.blessingsData);

        // 4. 恢复奇物系统
        Debug.Log("[GameSessionSaveManager] 4. 恢复奇物系统...");
        RestoreCuriosState(saveData.curiosData);

        // 5. 恢复物品系统（只恢复临时物品）
        Debug.Log("[GameSessionSaveManager] 5. 恢复物品系统...");
        RestoreSessionItems(saveData.sessionInventory);

        // 6. 恢复游戏进度
        Debug.Log("[GameSessionSaveManager] 6. 恢复游戏进度...");
        RestoreGameProgress(saveData);
    }

    #endregion

    #region 各系统数据收集方法

    /// <summary>
    /// The counters are copied into a SerializableDictionary so the save data does not hold the
    /// manager's own dictionary.
    /// </summary>
    private void SaveSeedManagerState(SeedManagerSaveData data)
    {
        if (SeedManager.Instance == null) return;

        data.gameSeed = SeedManager.Instance.GameSeed;
        data.useFixedSeed = SeedManager.Instance.UseFixedSeed;
        data.systemCounters = new SerializableDictionary<string, int>(
            SeedManager.Instance.GetAllSystemCounters()
        );

        Debug.Log($"  - 种子: {data.gameSeed}, 系统计数器: {data.systemCounters.Count} 个");
    }

    private void SaveSceneNaviState(SceneNaviSaveData data)
    {
        SceneNaviManager mgr = SceneNaviManager.Instance;
        // With no current cell, the whole navigation section, cell states included, stays at its
        // defaults.
        if (mgr == null || mgr.currentCell == null) return;

        data.currentCellQ = mgr.currentCell.q;
        data.currentCellR = mgr.currentCell.r;
        data.worldConfigName = mgr.worldConfig?.name;
        // Always written as zero here; the restore step does not read it.
        data.pendingStepChange = 0; // 清除延迟应用标志

        // 收集所有格子状态
        data.cellStates.Clear();
        // One entry per grid cell. RestoreSceneNaviState reads back only isVisited and isUnlocked,
        // so sceneNaviDataName and worldConfigName are stored but not applied during restore.
        foreach (SceneNaviGridCell cell in mgr.worldConfig.gridCells)
        {
            data.cellStates.Add(new CellRuntimeState
            {
                q = cell.q,
                r = cell.r,
                isVisited = cell.isVisited,
                isUnlocked = cell.isUnlocked,
                sceneNaviDataName = cell.sceneNaviData?.name
            });
        }

        Debug.Log($"  - 当前位置: ({data.currentCellQ}, {data.currentCellR}), 格子数: {data.cellStates.Count}");
    }

    private void SaveBlessingsState(BlessingsSaveData data)
    {
        if (BlessingManager.Instance == null) return;

        // 保存玩家祝福列表及强化状态
        data.playerBlessingNames.Clear();
        data.enhancedBlessingNames.Clear();
        // Null entries are skipped, and every name in enhancedBlessingNames is also in
        // playerBlessingNames.
        foreach (var blessing in BlessingManager.Instance.GetPlayerBlessings())
        {
            if (blessing != null)
            {
                data.playerBlessingNames.Add(blessing.name);
                if (blessing.IsEnhanced)
                {
                    data.enhancedBlessingNames.Add(blessing.name);
                }
            }
        }

        // 保存已解锁的特殊效果
        data.unlockedEffects = BlessingManager.Instance.GetUnlockedSpecialEffects();

        // 保存当前可用祝福池
        data.availableBlessingNames.Clear();
        // The available pool is saved, but RestoreBlessingsState rebuilds the pool with
        // InitializeBlessingPool rather than reading this list.
        foreach (var blessing in BlessingManager.Instance.GetAvailableBlessings())
        {
            if (blessing != null)
            {
                data.availableBlessingNames.Add(blessing.name);
            }
        }

        Debug.Log($"  - 玩家祝福: {data.playerBlessingNames.Count}个, 强化: {data.enhancedBlessingNames.Count}个, 可用池: {data.availableBlessingNames.Count}个");
    }

    private void SaveCuriosState(CuriosSaveData data)
    {
        if (CurioManager.Instance == null) return;

        // 保存玩家奇物列表
        data.playerCurios.Clear();
        // Each owned curio is stored with its active flag and usage count; the available pool
        // below is saved the same way as for blessings and is likewise not read during restore.
        foreach (var curio in CurioManager.Instance.GetPlayerCurios())
        {
            if (curio != null)
            {
                data.playerCurios.Add(new CurioRuntimeState
                {
                    curioName = curio.name,
                    isActive = curio.IsActive,
                    currentUsageCount = curio.CurrentUsageCount
                });
            }
        }

        // 保存当前可用奇物池
        data.availableCurioNames.Clear();
        foreach (var curio in CurioManager.Instance.GetAvailableCurios())
        {
            if (curio != null)
            {
                data.availableCurioNames.Add(curio.name);
            }
        }

        Debug.Log($"  - 玩家奇物: {data.playerCurios.Count}个, 可用池: {data.availableCurioNames.Count}个");
    }

    private void SaveSessionItems(ItemInventoryData data)
    {
        if (ItemManager.Instance == null) return;

        // 只保存临时物品
        List<ItemInstance> sessionItems = ItemManager.Instance.GetAllItems(ItemStorageType.Session);
        // A separate list is made so that later adds or removals in the manager do not change the
        // saved list.
        data.sessionItems = new List<ItemInstance>(sessionItems);

        Debug.Log($"  - 临时物品: {data.sessionItems.Count}个栈");
    }

    private void SaveGameProgress(GameSessionSaveData data)
    {
        GameProgressManager gpm = GameProgressManager.Instance;
        if (gpm == null) return;

        data.currentStepCount = gpm.GetCurrentStepCount();

        // 保存当前变体
        WorldPlane.PlaneVariant variant = gpm.GetCurrentVariant();
        // Variant index and name are written only when a variant exists; RestoreGameProgress
        // restores only the step count.
        if (variant != null)
        {
            data.currentVariantIndex = gpm.GetCurrentVariantIndex();
            data.currentPlaneName = variant.variantName;
        }

        Debug.Log($"  - 步数: {data.currentStepCount}, 变体: {data.currentPlaneName}");
    }

    #endregion

    #region 各系统数据恢复方法

    private void RestoreSeedManagerState(SeedManagerSaveData data)
    {
        if (SeedManager.Instance == null) return;

        SeedManager.Instance.SetGameSeed(data.gameSeed);
        SeedManager.Instance.SetUseFixedSeed(data.useFixedSeed);
        // The saved counters are copied into a new Dictionary before being handed to SeedManager.
        SeedManager.Instance.SetAllSystemCounters(
            new Dictionary<string, int>(data.systemCounters.ToDictionary())
        );

        Debug.Log($"  ✓ 种子系统已恢复: Seed={data.gameSeed}, 计数器={data.systemCounters.Count}个");
    }

    private void RestoreSceneNaviState(SceneNaviSaveData data)
    {
        SceneNaviManager mgr = SceneNaviManager.Instance;
        if (mgr == null) return;

        // 1. 恢复格子状态
        int cellsRestored = 0;
        // Saved cells that GetCell cannot find are skipped; cellsRestored counts only the matches.
        foreach (var cellState in data.cellStates)
        {
            var cell = mgr.GetCell(cellState.q, cellState.r);
            if (cell != null)
            {
                cell.isVisited = cellState.isVisited;
                cell.isUnlocked = cellState.isUnlocked;
                cellsRestored++;
            }
        }

        // 2. 恢复当前位置
        var currentCell = mgr.GetCell(data.currentCellQ, data.currentCellR);
        // If the saved current cell no longer exists, the position stays as it was, but the step
        // count below is still reset.
        if (currentCell != null)
        {
            mgr.SetCurrentCellDirect(currentCell);
        }

        // 3. 重置步数
        mgr.SetStepCount(0);

        Debug.Log($"  ✓ 导航系统已恢复: 位置({data.currentCellQ}, {data.currentCellR}), 格子状态={cellsRestored}个");
    }

    private void RestoreBlessingsState(BlessingsSaveData data)
    {
        if (BlessingManager.Instance == null) return;

        // 1. 初始化祝福池
        BlessingManager.Instance.InitializeBlessingPool();

        // 2. 恢复玩家祝福，同时恢复强化状态
        int restoredCount = 0;
        int enhancedCount = 0;
        foreach (string blessingName in data.playerBlessingNames)
        {
            // Blessings are found by asset name across every path collection, not only in the
            // rebuilt pool.
            BlessingSO blessing = FindBlessingByName(blessingName);
            if (blessing != null)
            {
                BlessingManager.Instance.AddBlessingToPlayer(blessing);
                restoredCount++;

                // 恢复强化状态
                if (data.enhancedBlessingNames.Contains(blessingName) && !blessing.IsEnhanced)
                {
                    blessing.Enhance();
                    enhancedCount++;
                }
            }
            else
            {
                Debug.LogWarning($"  ! 未找到祝福: {blessingName}");
            }
        }

        Debug.Log($"  ✓ 祝福系统已恢复: {restoredCount}个祝福, {enhancedCount}个强化");
    }

    /// <summary>
    /// Linear search over all collections; if two blessings share a name, the first one in
    /// collection order wins, and null collections or entries are skipped.
    /// </summary>
    private BlessingSO FindBlessingByName(string name)
    {
        if (BlessingManager.Instance == null || BlessingManager.Instance.AllPathBlessings == null)
            return null;

        foreach (var collection in BlessingManager.Instance.AllPathBlessings)
        {
            if (collection == null || collection.Blessings == null) continue;

            foreach (var blessing in collection.Blessings)
            {
                if (blessing != null && blessing.name == name)
                {
                    return blessing;
                }
            }
        }

        return null;
    }

    private void RestoreCuriosState(CuriosSaveData data)
    {
        if (CurioManager.Instance == null) return;

        // 1. 初始化奇物池
        CurioManager.Instance.InitializeCurioPool();

        // 2. 恢复玩家奇物，直接设置底层状态
        int restoredCount = 0;
        foreach (var curioState in data.playerCurios)
        {
            CurioSO curio = FindCurioByName(curioState.curioName);
            if (curio != null)
            {
                // 1. 先停用保证清洁状态
                curio.DeactivateEnhancements();
                curio.SetActiveState(false);
                curio.SetUsageCount(curioState.currentUsageCount);

                // 2. 添加到玩家奇物列表
                CurioManager.Instance.AddCurioToPlayer(curio, false);

                // 3. 如果之前是激活状态，重新激活
                if (curioState.isActive && !curio.IsUsageExhausted)
                {
                    curio.ActivateEnhancements();
                }

                // 4. 获得与激活会刷新次数，最后写回存档的剩余次数
                curio.SetUsageCount(curioState.currentUsageCount);

                restoredCount++;
            }
            else
            {
                Debug.LogWarning($"  ! 未找到奇物: {curioState.curioName}");
            }
        }

        Debug.Log($"  ✓ 奇物系统已恢复: {restoredCount}个奇物");
    }

    /// <summary>
    /// Same first-match name search as FindBlessingByName, over curio collections.
    /// </summary>
    private CurioSO FindCurioByName(string name)
    {
        if (CurioManager.Instance == null || CurioManager.Instance.AllCurioCollections == null)
            return null;

        foreach (var collection in CurioManager.Instance.AllCurioCollections)
        {
            if (collection == null || collection.Curios == null) continue;

            foreach (var curio in collection.Curios)
            {
                if (curio != null && curio.name == name)
                {
                    return curio;
                }
            }
        }

        return null;
    }

    private void RestoreSessionItems(ItemInventoryData data)
    {
        if (ItemManager.Instance == null) return;

        // 1. 清空所有临时物品（恢复前必须先清空当前数据）
        ItemManager.Instance.ClearInventory(ItemStorageType.Session);

        // 2. 按物品ID和数量恢复临时物品
        int restoredCount = 0;
        // Entries that are null or have an empty ItemID are skipped; each remaining stack is set
        // to its saved count in session storage.
        foreach (ItemInstance savedItem in data.sessionItems)
        {
            if (savedItem != null && !string.IsNullOrEmpty(savedItem.ItemID))
            {
                ItemManager.Instance.SetItemCount(savedItem.ItemID, savedItem.StackCount, ItemStorageType.Session);
                restoredCount++;
            }
        }

        Debug.Log($"  ✓ 物品系统已恢复: {restoredCount}个物品栈");
    }

    private void RestoreGameProgress(GameSessionSaveData data)
    {
        GameProgressManager gpm = GameProgressManager.Instance;
        if (gpm == null) return;

        // 恢复步数
        gpm.SetStepCount(data.currentStepCount);

        Debug.Log($"  ✓ 游戏进度已恢复: 步数={data.currentStepCount}");
    }

    #endregion

    #region 保存锁机制实现
    /// <summary>
    /// -999, -999 means nothing has been saved yet, so the first save on any cell goes through, as
    /// long as no cell uses those coordinates.
    /// </summary>
    private Vector2Int lastSavedCellPosition = new Vector2Int(-999, -999);  // 上次保存的格子位置，防止同一格子重复保存
    #endregion
}
