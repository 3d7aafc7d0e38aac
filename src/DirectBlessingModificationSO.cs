/*
 * Gains, loses or enhances a random number of blessings through BlessingManager in one call. A
 * non-empty specificBlessings list becomes the candidate pool and skips the path and rarity
 * filters. Otherwise the pool is fetched from the manager by mode and narrowed by path and
 * optional rarity. The count is fixed or drawn from a range, capped by the pool size, and
 * SelectRandom picks distinct entries. Randomness comes from SeedManager when present, seeded by
 * mode and pool contents, with UnityEngine.Random as the fallback.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[CreateAssetMenu(fileName = "DirectBlessingModificationSO", menuName = "效果/Direct Blessing Modification")]
public class DirectBlessingModificationSO : EffectComponentSO
{
    public enum CountMode
    {
        Exact,      // 精确数量
        Range       // 范围随机
    }

    public enum ModType
    {
        Gain,      // 获得
        Lose,      // 失去
        Enhance    // 强化
    }

    [Header("行为模式")]
    [Tooltip("Gain = 获得祝福 (从可用池), Lose = 失去祝福 (从玩家背包), Enhance = 强化祝福 (玩家背包中的可强化祝福)")]
    public ModType modificationType = ModType.Gain;

    [Header("数量设置")]
    [Tooltip("Exact = 精确数量, Range = 范围随机")]
    public CountMode countMode = CountMode.Exact;
    [Tooltip("精确模式下的数量，或范围模式下的最小值")]
    [Min(1)] public int count = 1;
    [Tooltip("范围模式下的最大值 (仅在 CountMode.Range 时生效)")]
    [Min(1)] public int maxCount = 3;

    [Header("效果展示")]
    [Tooltip("效果模式: None=无效果, Sequential=逐个播放, Unified=统一播放")]
    public BlessingEffectEvent.EffectMode effectMode = BlessingEffectEvent.EffectMode.Unified;

    [Header("指定祝福池")]
    [Tooltip("如果不为空，则从这个列表中选择祝福（忽略命途和稀有度筛选）")]
    public List<BlessingSO> specificBlessings = new List<BlessingSO>();

    [Header("筛选条件")]
    [Tooltip("如果为空，则不限制命途")]
    public PathSO specificPath;
    [Tooltip("是否限制稀有度")]
    public bool filterByRarity = false;
    [Tooltip("仅在 filterByRarity 为 true 时生效")]
    public BlsRarity specificRarity;

    [Header("随机设置")]
    private string seedKey = "DirectBlessingMod";
    public bool verbose = true;

    public override void ApplyEffect()
    {
        BlessingManager bm = BlessingManager.Instance;
        if (bm == null)
        {
            return;
        }

        List<BlessingSO> sourcePool = null;

        // 策略1: 优先使用指定的祝福池
        if (specificBlessings != null && specificBlessings.Count > 0)
        {
            // Null entries are dropped; if only nulls were listed, the effect stops here.
            sourcePool = specificBlessings
                .Where(b => b != null)
                .ToList();

            if (sourcePool.Count == 0)
            {
                if (verbose)
                {
                    Debug.LogWarning($"[DirectBlessingModification] 指定的祝福池中没有有效的祝福");
                }
                return;
            }

            // 指定池仅受 Mode 和 已拥有状态(Enhance) 限制
            if (modificationType == ModType.Enhance)
            {
                // For Enhance, listed blessings survive only if the player owns them, they can be
                // enhanced, and they are not yet enhanced. Gain and Lose use the list without
                // checking ownership. This filter may leave the pool empty, in which case an empty
                // selection is passed on.
                sourcePool = sourcePool.Where(b => 
                    bm.GetPlayerBlessings().Contains(b) && 
                    b.CanBeEnhanced && 
                    !b.IsEnhanced
                ).ToList();
            }
        }
        // 策略2: 使用筛选条件构建候选池
        else
        {
            // 1. 基础筛选 (根据 Mode 获取池子)
            if (modificationType == ModType.Gain)
            {
                sourcePool = bm.GetAvailableBlessings();
            }
            else if (modificationType == ModType.Lose)
            {
                sourcePool = bm.GetPlayerBlessings();
            }
            else // Enhance
            {
                sourcePool = bm.GetEnhanceableBlessings();
            }

            if (sourcePool == null || sourcePool.Count == 0)
            {
                if (verbose) Debug.LogWarning($"[DirectBlessingModification] 源列表为空 (Type: {modificationType})");
                return;
            }

            // 2. 再次筛选 (命途/稀有度)
            sourcePool = sourcePool.Where(b =>
            {
                // A null specificPath lets every path through. The rarity check runs only when
                // filterByRarity is set.
                if (specificPath != null && b.PathSO != specificPath) return false;
                if (filterByRarity && b.rarity != specificRarity) return false;
                return true;
            }).ToList();

            if (sourcePool.Count == 0)
            {
                if (verbose) Debug.Log("[DirectBlessingModification] 筛选后没有符合条件的祝福。");
                return;
            }
        }

        // 3. 随机挑选
        System.Random rng = null;
        if (SeedManager.Instance != null)
        {
            // XOR of name hashes yields the same value regardless of list order, so the same
            // candidate set seeds the same sequence. Two entries with the same name cancel each
            // other out.
            int poolHash = 0;
            foreach (var candidate in sourcePool)
                poolHash ^= candidate.BlessingName.GetHashCode();
            // If CreateSystemRandom throws, rng stays null and UnityEngine.Random is used for both
            // the count and the picks.
            try
            {
                rng = SeedManager.Instance.CreateSystemRandom(seedKey + "_" + modificationType.ToString(), poolHash);
            }
            catch { rng = null; }
        }

        // 确定本次应用的数量
        int actualCount = count;
        if (countMode == CountMode.Range)
        {
            // count and maxCount are swapped if given in reverse. max+1 is passed because the
            // upper bound is exclusive for both System.Random.Next and integer Random.Range; count
            // 1 with maxCount 3 yields 1, 2 or 3.
            int min = Mathf.Min(count, maxCount);
            int max = Mathf.Max(count, maxCount);
            if (rng != null)
            {
                actualCount = rng.Next(min, max + 1);
            }
            else
            {
                actualCount = Random.Range(min, max + 1);
            }
        }

        // Asking for 5 from a pool of 2 applies the change to 2 blessings.
        int selectCount = Mathf.Min(actualCount, sourcePool.Count);
        List<BlessingSO> selected = SelectRandom(sourcePool, selectCount, rng);

        // 4. 执行修改
        if (modificationType == ModType.Gain)
        {
            bm.AddBlessingsToPlayer(selected, effectMode);
        }
        else if (modificationType == ModType.Lose)
        {
            bm.RemoveBlessingsFromPlayer(selected, effectMode);
        }
        else // Enhance
        {
            bm.EnhanceBlessingsForPlayer(selected, effectMode);
        }

        if (verbose)
        {
            // The log reports selected.Count, which can be smaller than actualCount when the pool
            // was short.
            string actionText = modificationType == ModType.Gain ? "获得" : 
                               modificationType == ModType.Lose ? "失去" : "强化";
            string poolLabel = (specificBlessings != null && specificBlessings.Count > 0) ? "指定池" : "筛选池";
            Debug.Log($"[DirectBlessingModification] 玩家{actionText}了 {selected.Count} 个祝福 (来源: {poolLabel}, 模式: {effectMode})。");
        }
    }

    // ------------- 辅助方法 -------------
    private List<BlessingSO> SelectRandom(List<BlessingSO> source, int count, System.Random rng)
    {
        // Draws without replacement from a copy, so the caller's list is untouched. Each pick
        // removes its index, so no blessing is chosen twice.
        List<BlessingSO> chosen = new List<BlessingSO>();
        List<BlessingSO> pool = new List<BlessingSO>(source);
        for (int i = 0; i < count; i++)
        {
            if (pool.Count == 0) break;
            int idx;
            if (rng != null) idx = rng.Next(0, pool.Count);
            else idx = Random.Range(0, pool.Count);
            chosen.Add(pool[idx]);
            pool.RemoveAt(idx);
        }
        return chosen;
    }
}
