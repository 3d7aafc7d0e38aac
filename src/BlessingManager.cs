/*
 * Keeps three runtime lists: the blessings the player owns, the pool still obtainable, and the
 * special effects currently unlocked. The pool is built lazily from the deduplicated catalogue of
 * all path lists, keeping blessings whose path is unlocked and that the player doesn't own;
 * InitializeBlessingPool and CleanupAllBlessings reset it. Adding, removing and enhancing each
 * skip nulls and repeats, update the lists and the blessings' state, and raise special-effect and
 * path-count events. They then enqueue one BlessingEffectEvent unless the mode is None. Random
 * draws pick without repeats, weighted by each path's SpawnWeight.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 祝福管理器：管理本局的命途祝福目录、可获取池与玩家已拥有的祝福。
/// 获得、失去、强化祝福时同步更新数据与效果，并按 EffectMode 将展示动画排入事件队列。
/// </summary>
public class BlessingManager : Singleton<BlessingManager>
{
    [Header("命途祝福目录")]
    public List<PathBlessingsSO> AllPathBlessings = new List<PathBlessingsSO>();

    /// <summary>
    /// Adding moves a blessing from the pool to the player, and removing moves it back if its path
    /// is unlocked.
    /// </summary>
    private readonly List<BlessingSO> playerBlessings = new List<BlessingSO>();
    private readonly List<BlessingSO> availableBlessings = new List<BlessingSO>();
    /// <summary>
    /// Holds each effect type at most once and never holds 无.
    /// </summary>
    private readonly List<BlessingEffectType> unlockedSpecialEffects = new List<BlessingEffectType>();
    /// <summary>
    /// False until BuildAvailablePool runs; EnsurePool uses it to build the pool on first need.
    /// </summary>
    private bool poolInitialized = false;

    #region 祝福池

    /// <summary>
    /// 重置祝福池（新游戏开始或读档前调用）：清空玩家祝福，按已解锁命途重建可获取池
    /// </summary>
    public void InitializeBlessingPool()
    {
        // Ownership is emptied first, so the rebuild puts every unlocked blessing back into the
        // pool.
        ClearPlayerBlessings();
        BuildAvailablePool();
        Debug.Log($"[BlessingManager] 祝福池已初始化，可获取祝福: {availableBlessings.Count}个");
    }

    /// <summary>
    /// 清理所有祝福（游戏结束时调用）
    /// </summary>
    public void CleanupAllBlessings()
    {
        ClearPlayerBlessings();
        // Resets every catalogue blessing, not only the owned ones.
        foreach (var blessing in GetCatalogue())
        {
            blessing.ResetRuntimeState();
        }
        availableBlessings.Clear();
        poolInitialized = false;
        Debug.Log("[BlessingManager] 所有祝福已清理");
    }

    private void BuildAvailablePool()
    {
        availableBlessings.Clear();
        foreach (var blessing in GetCatalogue())
        {
            // 读档或新局前恢复资产上残留的运行时状态
            if (!playerBlessings.Contains(blessing))
            {
                blessing.ResetRuntimeState();
            }

            // A blessing that is owned or whose path is locked stays out of the pool.
            if (IsPathUnlocked(blessing) && !playerBlessings.Contains(blessing))
            {
                availableBlessings.Add(blessing);
            }
        }
        poolInitialized = true;
    }

    private bool IsPathUnlocked(BlessingSO blessing)
    {
        var path = FindPathOf(blessing);
        // A blessing found in no path list, or whose path has no PathSO, counts as unlocked.
        return path == null || path.PathSO == null || path.PathSO.IsUnlocked;
    }

    private void EnsurePool()
    {
        if (!poolInitialized)
        {
            BuildAvailablePool();
        }
    }

    /// <summary>
    /// 移除玩家的全部祝福（停用效果、重置强化），并通知各命途数量归零
    /// </summary>
    private void ClearPlayerBlessings()
    {
        // With nothing owned and no effects unlocked, no events are raised.
        if (playerBlessings.Count == 0 && unlockedSpecialEffects.Count == 0)
            return;

        var removed = new List<BlessingSO>(playerBlessings);
        // The counts are raised after the list is emptied, so every affected path reports 0.
        var affectedPaths = GetAffectedPaths(removed);
        foreach (var blessing in removed)
        {
            blessing.ResetRuntimeState();
        }
        playerBlessings.Clear();

        // Copied and cleared before the events fire, so a handler that queries
        // GetUnlockedSpecialEffects already sees it empty.
        var effects = new List<BlessingEffectType>(unlockedSpecialEffects);
        unlockedSpecialEffects.Clear();
        foreach (var effect in effects)
        {
            BlessingEventHandler.CallSpecialEffectRemoved(effect);
        }

        RaisePathCountChanged(affectedPaths);
    }

    /// <summary>
    /// 全部命途中的祝福（去重、去空）
    /// </summary>
    private List<BlessingSO> GetCatalogue()
    {
        var result = new List<BlessingSO>();
        if (AllPathBlessings == null) return result;

        foreach (var path in AllPathBlessings)
        {
            if (path == null || path.Blessings == null) continue;
            foreach (var blessing in path.Blessings)
            {
                // A blessing listed under two paths appears only once.
                if (blessing != null && !result.Contains(blessing))
                {
                    result.Add(blessing);
                }
            }
        }
        return result;
    }

    #endregion

    #region 获得 / 失去 / 强化

    /// <summary>
    /// 为玩家添加单个祝福；showAnimation 为 true 时播放获得动画
    /// </summary>
    public void AddBlessingToPlayer(BlessingSO blessing, bool showAnimation = false)
    {
        if (blessing == null)
        {
            Debug.LogWarning("[BlessingManager] 尝试添加空祝福");
            return;
        }

        // showAnimation maps to the Unified mode, or to None when false.
        AddBlessingsToPlayer(new List<BlessingSO> { blessing },
            showAnimation ? BlessingEffectEvent.EffectMode.Unified : BlessingEffectEvent.EffectMode.None);
    }

    /// <summary>
    /// 为玩家添加多个祝福（已拥有的会被跳过）
    /// </summary>
    public void AddBlessingsToPlayer(List<BlessingSO> blessings, BlessingEffectEvent.EffectMode mode)
    {
        if (blessings == null) return;
        // Builds the pool first if needed, so the blessing can be taken out of it.
        EnsurePool();

        var added = new List<BlessingSO>();
        foreach (var blessing in blessings)
        {
            // Skips owned blessings and repeats in the input: for [a, a, b] with a already owned,
            // only b is added.
            if (blessing == null || playerBlessings.Contains(blessing) || added.Contains(blessing))
                continue;

            playerBlessings.Add(blessing);
            availableBlessings.Remove(blessing);
            // Enhancements are activated once for each newly owned blessing.
            blessing.ActivateEnhancements();
            added.Add(blessing);
        }

        if (added.Count == 0) return;

        RaisePathCountChanged(GetAffectedPaths(added));

        foreach (var blessing in added)
        {
            // Blessings that share an effect type raise only one unlock event, and 无 raises none.
            UnlockSpecialEffect(blessing.SpecialEffectType);
        }

        var collectionManager = BlessingCollectionManager.Instance;
        if (collectionManager != null)
        {
            foreach (var blessing in added)
            {
                // Each new blessing is marked as discovered when a collection manager exists.
                collectionManager.DiscoverBlessing(blessing);
            }
        }

        Debug.Log($"[BlessingManager] 获得祝福: {string.Join(", ", added.Select(b => b.BlessingName))}");
        QueueEffect(added, BlessingUIEffectType.Gain, mode);
    }

    /// <summary>
    /// 移除玩家的多个祝福（未拥有的会被跳过），移除后回到可获取池并恢复未强化状态
    /// </summary>
    public void RemoveBlessingsFromPlayer(List<BlessingSO> blessings, BlessingEffectEvent.EffectMode mode)
    {
        if (blessings == null) return;
        EnsurePool();

        var removed = new List<BlessingSO>();
        foreach (var blessing in blessings)
        {
            if (blessing == null || !playerBlessings.Contains(blessing) || removed.Contains(blessing))
                continue;

            playerBlessings.Remove(blessing);
            blessing.ResetRuntimeState();
            // Only a catalogue blessing whose path is unlocked goes back to the pool; one added
            // from outside the catalogue does not.
            if (!availableBlessings.Contains(blessing) && IsPathUnlocked(blessing) && GetCatalogue().Contains(blessing))
            {
                availableBlessings.Add(blessing);
            }
            removed.Add(blessing);
        }

        if (removed.Count == 0) return;

        // 先撤销特殊效果，再通知命途数量变化
        foreach (var effect in removed.Select(b => b.SpecialEffectType).Distinct().ToList())
        {
            if (effect == BlessingEffectType.无 || !unlockedSpecialEffects.Contains(effect))
                continue;
            // An effect stays while another owned blessing still grants it. For example, removing
            // one of two blessings of type X keeps X unlocked.
            if (playerBlessings.Any(b => b.SpecialEffectType == effect))
                continue;

            unlockedSpecialEffects.Remove(effect);
            BlessingEventHandler.CallSpecialEffectRemoved(effect);
        }

        RaisePathCountChanged(GetAffectedPaths(removed));

        Debug.Log($"[BlessingManager] 失去祝福: {string.Join(", ", removed.Select(b => b.BlessingName))}");
        QueueEffect(removed, BlessingUIEffectType.Loss, mode);
    }

    /// <summary>
    /// 强化玩家的多个祝福（仅已拥有、可强化且未强化的生效）
    /// </summary>
    public void EnhanceBlessingsForPlayer(List<BlessingSO> blessings, BlessingEffectEvent.EffectMode mode)
    {
        if (blessings == null) return;

        var enhanced = new List<BlessingSO>();
        foreach (var blessing in blessings)
        {
            if (blessing == null || !playerBlessings.Contains(blessing) || enhanced.Contains(blessing))
                continue;
            // Only owned blessings that can be enhanced and aren't enhanced yet are changed; the
            // pool is not touched here.
            if (!blessing.CanBeEnhanced || blessing.IsEnhanced)
                continue;

            blessing.Enhance();
            enhanced.Add(blessing);
        }

        if (enhanced.Count == 0) return;

        // 数量未变，但通知界面刷新强化状态
        RaisePathCountChanged(GetAffectedPaths(enhanced));

        Debug.Log($"[BlessingManager] 强化祝福: {string.Join(", ", enhanced.Select(b => b.BlessingName))}");
        QueueEffect(enhanced, BlessingUIEffectType.Enhance, mode);
    }

    private void UnlockSpecialEffect(BlessingEffectType effect)
    {
        if (effect == BlessingEffectType.无 || unlockedSpecialEffects.Contains(effect))
            return;

        unlockedSpecialEffects.Add(effect);
        BlessingEventHandler.CallSpecialEffectUnlocked(effect);
    }

    private void QueueEffect(List<BlessingSO> blessings, BlessingUIEffectType type, BlessingEffectEvent.EffectMode mode)
    {
        // With mode None or an empty list, no event is queued.
        if (mode == BlessingEffectEvent.EffectMode.None || blessings.Count == 0)
            return;

        if (EventQueueManager.Instance == null)
        {
            Debug.LogWarning("[BlessingManager] EventQueueManager 不存在，跳过祝福展示动画");
            return;
        }

        // The list is copied, so later changes by the caller don't alter the queued event.
        EventQueueManager.Instance.EnqueueEvent(new BlessingEffectEvent(new List<BlessingSO>(blessings), type, mode));
    }

    #endregion

    #region 命途数量通知

    /// <summary>
    /// Prefers the first path list that contains the blessing, then any path list with the same
    /// PathSO; otherwise returns null.
    /// </summary>
    private PathBlessingsSO FindPathOf(BlessingSO blessing)
    {
        if (blessing == null || AllPathBlessings == null) return null;

        foreach (var path in AllPathBlessings)
        {
            if (path != null && path.Blessings != null && path.Blessings.Contains(blessing))
                return path;
        }

        if (blessing.PathSO == null) return null;
        return AllPathBlessings.FirstOrDefault(p => p != null && p.PathSO == blessing.PathSO);
    }

    private List<PathBlessingsSO> GetAffectedPaths(List<BlessingSO> blessings)
    {
        var paths = new List<PathBlessingsSO>();
        foreach (var blessing in blessings)
        {
            var path = FindPathOf(blessing);
            if (path != null && !paths.Contains(path))
                paths.Add(path);
        }
        return paths;
    }

    private int GetPlayerCountInPath(PathBlessingsSO path)
    {
        // Counts through FindPathOf, so a blessing matched only by its PathSO is counted too.
        return playerBlessings.Count(b => FindPathOf(b) == path);
    }

    private void RaisePathCountChanged(List<PathBlessingsSO> paths)
    {
        foreach (var path in paths)
        {
            EventHandler.CallPathBlessingsCountChanged(path, GetPlayerCountInPath(path));
        }
    }

    #endregion

    #region 查询

    public List<BlessingSO> GetPlayerBlessings()
    {
        // Returns a copy, so callers cannot change ownership through it.
        return new List<BlessingSO>(playerBlessings);
    }

    public bool HasBlessing(BlessingSO blessing)
    {
        return blessing != null && playerBlessings.Contains(blessing);
    }

    public List<BlessingSO> GetAvailableBlessings()
    {
        EnsurePool();
        // Filters out nulls and owned blessings again as it reads the pool.
        return availableBlessings.Where(b => b != null && !playerBlessings.Contains(b)).ToList();
    }

    public List<BlessingSO> GetAvailableBlessings(BlsRarity rarity)
    {
        // Rarity is filtered after the availability checks.
        return GetAvailableBlessings().Where(b => b.rarity == rarity).ToList();
    }

    /// <summary>
    /// 玩家已拥有、可强化且尚未强化的祝福
    /// </summary>
    public List<BlessingSO> GetEnhanceableBlessings()
    {
        return playerBlessings.Where(b => b != null && b.CanBeEnhanced && !b.IsEnhanced).ToList();
    }

    public List<BlessingEffectType> GetUnlockedSpecialEffects()
    {
        return new List<BlessingEffectType>(unlockedSpecialEffects);
    }

    /// <summary>
    /// 随机抽取玩家尚未拥有的祝福（按命途权重，不重复；池不足时返回的数量会少于 count）
    /// </summary>
    public List<BlessingSO> GetRandomNewBlessings(int count)
    {
        return DrawWeighted(GetAvailableBlessings(), count);
    }

    public List<BlessingSO> GetRandomNewBlessings(int count, BlsRarity rarity)
    {
        return DrawWeighted(GetAvailableBlessings(rarity), count);
    }

    private List<BlessingSO> DrawWeighted(List<BlessingSO> candidates, int count)
    {
        var result = new List<BlessingSO>();
        if (candidates == null || candidates.Count == 0 || count <= 0) return result;

        // With a SeedManager, the Random comes from it, keyed by "BlessingDraw" and a hash of the
        // candidates' names; without one, an unseeded System.Random is used.
        System.Random random = SeedManager.Instance != null
            ? SeedManager.Instance.CreateSystemRandom("BlessingDraw", SeedManager.Instance.GetListHash(candidates, b => b.name))
            : new System.Random();

        var pool = new List<BlessingSO>(candidates);
        while (result.Count < count && pool.Count > 0)
        {
            float totalWeight = 0f;
            foreach (var blessing in pool)
                totalWeight += GetWeight(blessing);
            // If every remaining weight is 0, the draw stops early and returns fewer than count.
            if (totalWeight <= 0f) break;

            // For example, weights 2, 1 and 1 give a total of 4. A roll of 2.5 leaves 0.5 after
            // the first blessing and -0.5 after the second, so the second is picked.
            double roll = random.NextDouble() * totalWeight;
            int index = -1;
            for (int i = 0; i < pool.Count; i++)
            {
                float weight = GetWeight(pool[i]);
                if (weight <= 0f) continue;
                // 浮点误差时落到最后一个有权重的祝福
                index = i;
                roll -= weight;
                if (roll < 0) break;
            }

            // index cannot stay -1 here, because a positive total implies at least one positive
            // weight.
            result.Add(pool[index]);
            // Taken out of the pool so it cannot be drawn twice.
            pool.RemoveAt(index);
        }

        return result;
    }

    /// <summary>
    /// 抽取权重取自命途的 SpawnWeight；无命途时为 1
    /// </summary>
    private float GetWeight(BlessingSO blessing)
    {
        // A negative SpawnWeight is clamped to 0, which leaves that path's blessings out of
        // weighted draws.
        return blessing.PathSO != null ? Mathf.Max(0f, blessing.PathSO.SpawnWeight) : 1f;
    }

    #endregion
}
