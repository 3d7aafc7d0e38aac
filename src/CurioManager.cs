/*
 * Keeps three sets of curio state: the catalogue (each distinct non-null curio in
 * AllCurioCollections), the list the player owns, and the available pool of catalogue curios the
 * player does not own. Add, remove and repair calls update these lists, turn each curio's
 * enhancements on or off, raise OnCurioPoolChanged, and queue a CurioEffectEvent with a copy of
 * the affected list unless the mode is None. EnsurePool builds the pool lazily on the first add,
 * remove or available query, and InitializeCurioPool builds it directly. CleanupAllCurios marks
 * the pool unbuilt again. Every query that returns a list returns a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 奇物管理器：管理奇物目录、本局可获取池与玩家已拥有的奇物。
/// 获得、失去、修复奇物时同步更新数据与效果，并按 EffectMode 将展示动画排入事件队列。
/// </summary>
public class CurioManager : Singleton<CurioManager>
{
    [Header("奇物目录")]
    public List<CurioCollectionSO> AllCurioCollections = new List<CurioCollectionSO>();

    /// <summary>
    /// 玩家奇物（及其使用次数）发生变化时触发
    /// </summary>
    public event Action OnCurioPoolChanged;

    /// <summary>
    /// Owned curios in the order they were gained. Entries are unique because AddCuriosToPlayer
    /// skips any curio already present.
    /// </summary>
    private readonly List<CurioSO> playerCurios = new List<CurioSO>();
    /// <summary>
    /// Catalogue curios the player does not own. GetAvailableCurios filters against playerCurios
    /// again when it reads this list.
    /// </summary>
    private readonly List<CurioSO> availableCurios = new List<CurioSO>();
    /// <summary>
    /// Stays false until BuildAvailablePool runs. CleanupAllCurios sets it back to false, so the
    /// next EnsurePool rebuilds the pool.
    /// </summary>
    private bool poolInitialized = false;

    #region 奇物池

    /// <summary>
    /// 重置奇物池（新游戏开始或读档前调用）：移除玩家奇物，所有奇物恢复初始状态并回到可获取池
    /// </summary>
    public void InitializeCurioPool()
    {
        // Owned curios are cleared first, so BuildAvailablePool finds none owned and puts every
        // catalogue curio back in the pool.
        ClearPlayerCurios();
        BuildAvailablePool();
        RaisePoolChanged();
        Debug.Log($"[CurioManager] 奇物池已初始化，可获取奇物: {availableCurios.Count}个");
    }

    /// <summary>
    /// 清理所有奇物（游戏结束时调用）：停用全部效果并清空奇物池
    /// </summary>
    public void CleanupAllCurios()
    {
        ClearPlayerCurios();
        // Every catalogue curio is reset, not only the owned ones, so no asset keeps active
        // enhancements or spent uses after cleanup.
        foreach (var curio in GetCatalogue())
        {
            ResetCurioState(curio);
        }
        availableCurios.Clear();
        poolInitialized = false;
        RaisePoolChanged();
        Debug.Log("[CurioManager] 所有奇物已清理");
    }

    private void BuildAvailablePool()
    {
        availableCurios.Clear();
        foreach (var curio in GetCatalogue())
        {
            // 资产上可能残留上一局的激活状态与次数
            if (!playerCurios.Contains(curio))
            {
                ResetCurioState(curio);
                availableCurios.Add(curio);
            }
        }
        // The flag is set even when the catalogue is empty, so an empty pool is not rebuilt on
        // each query.
        poolInitialized = true;
    }

    private void EnsurePool()
    {
        if (!poolInitialized)
        {
            BuildAvailablePool();
        }
    }

    private void ClearPlayerCurios()
    {
        // playerCurios is cleared before the resets run. If a reset calls UpdateRepairableState,
        // that method returns early for the now-unowned curio, so no event is raised for each
        // curio.
        var owned = new List<CurioSO>(playerCurios);
        playerCurios.Clear();
        foreach (var curio in owned)
        {
            ResetCurioState(curio);
        }
    }

    /// <summary>
    /// 停用效果并恢复满次数
    /// </summary>
    private void ResetCurioState(CurioSO curio)
    {
        if (curio == null) return;
        curio.DeactivateEnhancements();
        curio.ResetUsageCount();
    }

    /// <summary>
    /// 全部集合中的奇物（去重、去空）
    /// </summary>
    private List<CurioSO> GetCatalogue()
    {
        var result = new List<CurioSO>();
        // With no collections the catalogue is empty, and so is every pool built from it.
        if (AllCurioCollections == null) return result;

        foreach (var collection in AllCurioCollections)
        {
            if (collection == null || collection.Curios == null) continue;
            foreach (var curio in collection.Curios)
            {
                // A curio listed in several collections appears once, at the position where it is
                // first found.
                if (curio != null && !result.Contains(curio))
                {
                    result.Add(curio);
                }
            }
        }
        return result;
    }

    #endregion

    #region 获得 / 失去 / 修复

    /// <summary>
    /// 为玩家添加单个奇物；showAnimation 为 true 时播放获得动画
    /// </summary>
    public void AddCurioToPlayer(CurioSO curio, bool showAnimation = false)
    {
        if (curio == null)
        {
            Debug.LogWarning("[CurioManager] 尝试添加空奇物");
            return;
        }

        // showAnimation set to true maps to Unified mode. false maps to None, so no effect event
        // is queued.
        AddCuriosToPlayer(new List<CurioSO> { curio },
            showAnimation ? CurioEffectEvent.EffectMode.Unified : CurioEffectEvent.EffectMode.None);
    }

    /// <summary>
    /// 为玩家添加多个奇物（已拥有的会被跳过），获得时激活奇物效果并记入图鉴
    /// </summary>
    public void AddCuriosToPlayer(List<CurioSO> curios, CurioEffectEvent.EffectMode mode)
    {
        if (curios == null) return;
        EnsurePool();

        var added = new List<CurioSO>();
        foreach (var curio in curios)
        {
            // Nulls, curios already owned and repeats within the argument list are skipped. For
            // example, [A, A, B] with A already owned adds only B.
            if (curio == null || playerCurios.Contains(curio) || added.Contains(curio))
                continue;

            playerCurios.Add(curio);
            availableCurios.Remove(curio);

            // 读档恢复的已用完奇物（次数为 0）保持停用，等待修复
            bool spent = curio.HasUsageLimit && curio.CurrentUsageCount == 0;
            if (!spent)
            {
                curio.ActivateEnhancements();
            }

            added.Add(curio);
        }

        // If nothing new was added, no event fires and nothing is recorded as discovered.
        if (added.Count == 0) return;

        // Discovery is skipped without a warning when no CurioCollectionManager instance exists.
        CurioCollectionManager.Instance?.DiscoverCurios(added);

        Debug.Log($"[CurioManager] 获得奇物: {string.Join(", ", added.Select(c => c.CurioName))}");
        RaisePoolChanged();
        QueueEffect(added, false, mode);
    }

    /// <summary>
    /// 移除玩家的多个奇物（未拥有的会被跳过），移除时停用效果并放回可获取池
    /// </summary>
    public void RemoveCuriosFromPlayer(List<CurioSO> curios, CurioEffectEvent.EffectMode mode)
    {
        if (curios == null) return;
        EnsurePool();

        // The catalogue is fetched once per call because each fetch walks every collection.
        var catalogue = GetCatalogue();
        var removed = new List<CurioSO>();
        foreach (var curio in curios)
        {
            if (curio == null || !playerCurios.Contains(curio) || removed.Contains(curio))
                continue;

            playerCurios.Remove(curio);
            // The reset turns off enhancements and refills uses, so a curio gained again later
            // starts fresh.
            ResetCurioState(curio);
            // A removed curio goes back to the pool only if it is in the catalogue and not already
            // there. A curio granted from outside AllCurioCollections is simply dropped.
            if (catalogue.Contains(curio) && !availableCurios.Contains(curio))
            {
                availableCurios.Add(curio);
            }
            removed.Add(curio);
        }

        if (removed.Count == 0) return;

        Debug.Log($"[CurioManager] 失去奇物: {string.Join(", ", removed.Select(c => c.CurioName))}");
        RaisePoolChanged();
        QueueEffect(removed, true, mode);
    }

    /// <summary>
    /// 修复玩家的多个奇物：恢复满使用次数，已用完的重新激活效果
    /// </summary>
    public void RepairCurios(List<CurioSO> curios, CurioEffectEvent.EffectMode mode)
    {
        // Unlike add and remove, repair does not call EnsurePool, because it only touches curios
        // the player owns.
        if (curios == null) return;

        var repaired = new List<CurioSO>();
        foreach (var curio in curios)
        {
            if (curio == null || !playerCurios.Contains(curio) || repaired.Contains(curio))
                continue;
            if (!curio.IsRepairable)
                continue;

            curio.Repair();
            repaired.Add(curio);
        }

        if (repaired.Count == 0) return;

        // Repair 已通过 UpdateRepairableState 触发 OnCurioPoolChanged
        Debug.Log($"[CurioManager] 修复奇物: {string.Join(", ", repaired.Select(c => c.CurioName))}");
        // The repair display plays as a gain, with isLoss set to false.
        QueueEffect(repaired, false, mode);
    }

    /// <summary>
    /// 奇物使用次数变化时由 CurioSO 调用，次数显示随之变化
    /// </summary>
    public void UpdateRepairableState(CurioSO curio)
    {
        // Changes to curios the player does not own raise nothing, so listeners only hear about
        // owned curios.
        if (curio == null || !playerCurios.Contains(curio)) return;

        RaisePoolChanged();
    }

    private void QueueEffect(List<CurioSO> curios, bool isLoss, CurioEffectEvent.EffectMode mode)
    {
        if (mode == CurioEffectEvent.EffectMode.None || curios.Count == 0)
            return;

        // Without an EventQueueManager the data changes still stand, and only the display is
        // skipped.
        if (EventQueueManager.Instance == null)
        {
            Debug.LogWarning("[CurioManager] EventQueueManager 不存在，跳过奇物展示动画");
            return;
        }

        // A copy is passed, so later edits to the caller's list do not change the queued event.
        EventQueueManager.Instance.EnqueueEvent(new CurioEffectEvent(new List<CurioSO>(curios), isLoss, mode));
    }

    private void RaisePoolChanged()
    {
        OnCurioPoolChanged?.Invoke();
    }

    #endregion

    #region 查询

    public List<CurioSO> GetPlayerCurios()
    {
        return new List<CurioSO>(playerCurios);
    }

    public List<CurioSO> GetPlayerCurios(CurioType type)
    {
        // playerCurios never holds null entries, so the type filter needs no null check.
        return playerCurios.Where(c => c.curioType == type).ToList();
    }

    public int GetPlayerPositiveCurioCount()
    {
        return playerCurios.Count(c => c.curioType == CurioType.Positive);
    }

    public int GetPlayerNegativeCurioCount()
    {
        return playerCurios.Count(c => c.curioType == CurioType.Negative);
    }

    public bool HasCurio(CurioSO curio)
    {
        return curio != null && playerCurios.Contains(curio);
    }

    /// <summary>
    /// 可获取池中玩家尚未拥有的奇物（包含不可随机抽取的）
    /// </summary>
    public List<CurioSO> GetAvailableCurios()
    {
        EnsurePool();
        // The pool is built on the first query, so calling this before InitializeCurioPool still
        // returns every unowned catalogue curio.
        return availableCurios.Where(c => c != null && !playerCurios.Contains(c)).ToList();
    }

    public List<CurioSO> GetAvailableCurios(CurioType type)
    {
        return GetAvailableCurios().Where(c => c.curioType == type).ToList();
    }

    public int GetAvailableCurioCount(CurioType type)
    {
        return GetAvailableCurios(type).Count;
    }

    /// <summary>
    /// 玩家拥有的、使用次数未满的奇物
    /// </summary>
    public List<CurioSO> GetRepairableCurios()
    {
        return playerCurios.Where(c => c.IsRepairable).ToList();
    }

    public int GetRepairableCurioCount()
    {
        return GetRepairableCurios().Count;
    }

    /// <summary>
    /// 随机抽取玩家尚未拥有的指定类型奇物（不重复，跳过不可随机抽取的；池不足时返回的数量会少于 count）
    /// </summary>
    public List<CurioSO> GetRandomNewCurios(int count, CurioType type)
    {
        // Curios flagged cannotBeRandomlySelected stay in GetAvailableCurios but are never drawn
        // here.
        var candidates = GetAvailableCurios(type).Where(c => !c.cannotBeRandomlySelected).ToList();
        return DrawRandom(candidates, count);
    }

    private List<CurioSO> DrawRandom(List<CurioSO> candidates, int count)
    {
        var result = new List<CurioSO>();
        // Null or empty candidates, or a count of zero or less, return an empty list.
        if (candidates == null || candidates.Count == 0 || count <= 0) return result;

        // With a SeedManager, the generator comes from CreateSystemRandom with the key "CurioDraw"
        // and a hash of the candidates' names. Without one, a new unseeded System.Random is used.
        System.Random random = SeedManager.Instance != null
            ? SeedManager.Instance.CreateSystemRandom("CurioDraw", SeedManager.Instance.GetListHash(candidates, c => c.name))
            : new System.Random();

        var pool = new List<CurioSO>(candidates);
        // Draws without replacement by removing each pick from the copy. With 5 candidates and a
        // count of 3 the result holds 3 distinct curios, and with a count of 8 it holds only 5.
        while (result.Count < count && pool.Count > 0)
        {
            int index = random.Next(pool.Count);
            result.Add(pool[index]);
            pool.RemoveAt(index);
        }
        return result;
    }

    #endregion
}
