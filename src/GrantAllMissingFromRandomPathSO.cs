/*
 * Picks one path at random among those that still hold at least one blessing the player lacks. It
 * then grants every missing blessing from that path in one BlessingManager call, ordered by
 * rarity. With onlyGrantIfAvailable set, both the path check and the grant list also require the
 * blessing to be in the manager's available pool. The path choice uses a SeedManager generator,
 * seeded from the candidate path names, when enabled and present; otherwise it uses
 * UnityEngine.Random.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// 从随机一个命途中授予玩家缺少的所有祝福
/// 注：适用于特殊祝福机制，如命途规培仪。
/// </summary>
[CreateAssetMenuAttribute(menuName = "效果/Grant All Missing From Random Path", fileName = "GrantAllMissingFromRandomPathSO")]
public class GrantAllMissingFromRandomPathSO : EffectComponentSO
{
    [Header("效果展示")]
    [Tooltip("效果模式: None=无效果, Sequential=逐个播放, Unified=统一播放")]
    public BlessingEffectEvent.EffectMode effectMode = BlessingEffectEvent.EffectMode.Unified;

    [Header("随机选择设置")]
    [Tooltip("如果开启，则优先使用 SeedManager 生成随机（便于复现）。如果项目内没有 SeedManager，会自动回退到非确定性随机。")]
    public bool useSeedManagerIfAvailable = true;
    [Tooltip("用于 SeedManager 的 key（仅在 useSeedManagerIfAvailable 为 true 且 SeedManager 可用时生效）。")]
    private string seedKey = "GrantAllMissingFromRandomPath";

    [Header("行为选项")]
    [Tooltip("是否只授予当前可获取池（BlessingManager.GetAvailableBlessings()）中存在的祝福。\n" +
             "false = 无视池，直接授予该命途中玩家尚未拥有的所有祝福（推荐）。\n" +
             "true = 仅授予同时在可用池中的祝福。")]
    public bool onlyGrantIfAvailable = false;
    [Tooltip("是否在控制台打印调试信息")]
    public bool verbose = true;

    public override void ApplyEffect()
    {
        BlessingManager bm = BlessingManager.Instance;
        if (bm == null)
        {
            Debug.LogError("[GrantAllMissingFromRandomPathSO] 找不到 BlessingManager.Instance，无法执行效果。");
            return;
        }

        // 确保有命途数据
        List<PathBlessingsSO> allPaths = bm.AllPathBlessings;
        if (allPaths == null || allPaths.Count == 0)
        {
            if (verbose) Debug.LogWarning("[GrantAllMissingFromRandomPathSO] BlessingManager.AllPathBlessings 为空。");
            return;
        }

        // 当前玩家已有祝福与可用池快照
        var playerBlessings = bm.GetPlayerBlessings();
        List<BlessingSO> availablePool = null;
        if (onlyGrantIfAvailable)
        {
            availablePool = bm.GetAvailableBlessings();
            // A null pool becomes an empty list so the Contains checks below do not throw; in that
            // case nothing counts as grantable.
            if (availablePool == null) availablePool = new List<BlessingSO>();
        }

        // 仅筛选出存在至少一个“需要授予”的命途（无论它是否是当前池的主导命途）
        var candidatePaths = allPaths
            .Where(path => path != null && path.Blessings != null)
            .Where(path => path.Blessings.Any(b =>
                b != null &&
                !playerBlessings.Contains(b) &&
                (!onlyGrantIfAvailable || availablePool.Contains(b))
            ))
            .ToList();

        // No path has anything left to grant, so the effect ends without logging even when verbose
        // is on.
        if (candidatePaths.Count == 0)
        {
            return;
        }

        // 选择一个随机命途（可使用 SeedManager 保证可复现）
        int chosenIndex = 0;
        System.Random rng = null;
        if (useSeedManagerIfAvailable && SeedManager.Instance != null)
        {
            int stateHash = 0;
            // Hashing the candidate names makes the seed depend on which paths are still eligible;
            // a null name contributes 0.
            foreach (var pathName in candidatePaths.Select(p => p.name).OrderBy(n => n))
                stateHash ^= (pathName != null ? pathName.GetHashCode() : 0);
            try
            {
                // The ?? guards a null key. A throw from CreateSystemRandom falls through to
                // UnityEngine.Random.
                rng = SeedManager.Instance.CreateSystemRandom(seedKey ?? "GrantAllMissingFromRandomPath", stateHash);
            }
            catch
            {
                rng = null;
            }
        }

        if (rng != null)
        {
            chosenIndex = rng.Next(0, candidatePaths.Count);
        }
        else
        {
            // The integer overload of Random.Range excludes its upper bound, so indices 0 through
            // Count-1 can all be chosen.
            chosenIndex = UnityEngine.Random.Range(0, candidatePaths.Count);
        }

        PathBlessingsSO chosenPath = candidatePaths[chosenIndex];
        if (verbose)
        {
            Debug.Log($"[GrantAllMissingFromRandomPathSO] 选中命途: {chosenPath.name} (候选数: {candidatePaths.Count}, 索引: {chosenIndex})");
        }

        // 构造要授予的祝福集合：该命途中玩家尚未拥有且（如果需要）在可用池中的祝福
        List<BlessingSO> toGrant = new List<BlessingSO>();

        // Applies the same three conditions as the candidate filter, so the chosen path normally
        // yields at least one blessing. The empty check below still guards this.
        foreach (var b in chosenPath.Blessings)
        {
            if (b == null) continue;
            if (playerBlessings.Contains(b)) continue;
            if (onlyGrantIfAvailable && !availablePool.Contains(b)) continue;
            toGrant.Add(b);
        }

        if (toGrant.Count == 0)
        {
            if (verbose) Debug.Log("[GrantAllMissingFromRandomPathSO] 选中命途在过滤条件下没有需要授予的祝福（可能已被其它逻辑同步授予）。");
            return;
        }

        // 按稀有度排序
        toGrant = toGrant.OrderBy(b => b.rarity).ToList();

        // 执行授予（使用 BlessingManager 提供的接口以触发事件）
        bm.AddBlessingsToPlayer(toGrant, effectMode);

        if (verbose)
        {
            Debug.Log($"[GrantAllMissingFromRandomPathSO] 向玩家授予 {toGrant.Count} 个来自命途 '{chosenPath.name}' 的祝福 " +
                      $"(模式: {effectMode}, onlyGrantIfAvailable={onlyGrantIfAvailable}).");
        }
    }
}
