/*
 * Turns a BlessingSelectionConfig into selectable cards and grants the chosen one. GenerateItems
 * reads the ChoosableBlessingCount attribute as a delta from its base value. It then draws unowned
 * blessings through BlessingManager by a single rarity, by a rarity distribution, or from any
 * rarity. Draw filters out duplicates and an exclusion set, so one round never lists the same
 * blessing twice. ConfirmSelection adds the blessing to the player and, for cards shown enhanced,
 * enhances it at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 祝福选择项提供者：按配置从未拥有的祝福中生成每轮卡片，并把玩家选中的祝福授予玩家。
/// </summary>
public class BlessingSelectionProvider : ISelectionProvider
{
    public List<ISelectableItem> GenerateItems(ISelectionConfig config, bool forceRefresh)
    {
        var items = new List<ISelectableItem>();
        // A config of another type gives null here, so the method returns an empty list and logs a
        // warning.
        var blessingConfig = config as BlessingSelectionConfig;
        var generation = blessingConfig?.GenerationConfig;
        if (generation == null || BlessingManager.Instance == null)
        {
            Debug.LogWarning("[BlessingSelectionProvider] 配置无效或 BlessingManager 不存在，无法生成祝福卡片");
            return items;
        }

        int delta = GetChoiceCountDelta();
        List<BlessingSO> blessings;
        switch (generation.Type)
        {
            case GenerationType.SpecificRarity:
                // Max(1, ...) keeps at least one card when the delta cuts below it; e.g. Count 3
                // with delta -1 draws 2.
                blessings = Draw(Mathf.Max(1, generation.Count + delta), generation.Rarity, new HashSet<BlessingSO>());
                break;
            case GenerationType.RarityDistribution:
                blessings = DrawByDistribution(generation, delta);
                break;
            default:
                blessings = Draw(Mathf.Max(1, generation.Count + delta), null, new HashSet<BlessingSO>());
                break;
        }

        foreach (var blessing in blessings)
        {
            items.Add(new BlessingSelectableItem(blessing, blessingConfig.ShowEnhanced));
        }

        return items;
    }

    public void ConfirmSelection(ISelectableItem item)
    {
        // Items of other types fall back to GetItemData, and anything that is not a BlessingSO is
        // rejected.
        var blessing = (item as BlessingSelectableItem)?.GetBlessing() ?? item?.GetItemData() as BlessingSO;
        if (blessing == null)
        {
            Debug.LogWarning("[BlessingSelectionProvider] 选中的项目不是祝福");
            return;
        }

        var manager = BlessingManager.Instance;
        if (manager == null)
        {
            Debug.LogError("[BlessingSelectionProvider] BlessingManager 不存在，无法授予祝福");
            return;
        }

        manager.AddBlessingToPlayer(blessing);

        // 以强化版本展示的卡片，选中后直接获得强化版本
        if (item is BlessingSelectableItem blessingItem && blessingItem.ShowAsEnhanced
            && blessing.CanBeEnhanced && !blessing.IsEnhanced)
        {
            // This runs after the blessing is added, and the IsEnhanced check skips a blessing
            // that is already enhanced.
            manager.EnhanceBlessingsForPlayer(new List<BlessingSO> { blessing }, BlessingEffectEvent.EffectMode.None);
        }

        Debug.Log($"[BlessingSelectionProvider] 玩家选择了祝福: {blessing.BlessingName}");
    }

    private List<BlessingSO> DrawByDistribution(BlessingGenerationConfig generation, int delta)
    {
        var result = new List<BlessingSO>();
        // Requirements are copied into new RarityRequirement objects, so the reductions below
        // leave the config's distribution untouched; null and non-positive entries are dropped.
        var requirements = generation.Distribution?.Requirements?
            .Where(r => r != null && r.Count > 0)
            .Select(r => new RarityRequirement(r.Rarity, r.Count))
            .ToList() ?? new List<RarityRequirement>();

        // 选择数量修正：减少时从低星级开始扣除，至少保留一张
        int total = requirements.Sum(r => r.Count);
        // Example: 1★x2 and 3★x1 (total 3) with delta -5 give toRemove = min(5, 2) = 2, which is
        // taken in ascending Rarity order, so at least one card always remains.
        int toRemove = delta < 0 ? Mathf.Min(-delta, Mathf.Max(0, total - 1)) : 0;
        foreach (var requirement in requirements.OrderBy(r => r.Rarity))
        {
            if (toRemove <= 0) break;
            int removed = Mathf.Min(requirement.Count, toRemove);
            requirement.Count -= removed;
            toRemove -= removed;
        }

        var chosen = new HashSet<BlessingSO>();
        // Draws follow the original requirement order, and each rarity's picks join chosen, so
        // later draws skip them.
        foreach (var requirement in requirements)
        {
            if (requirement.Count <= 0) continue;
            var drawn = Draw(requirement.Count, requirement.Rarity, chosen);
            result.AddRange(drawn);
            chosen.UnionWith(drawn);
        }

        // 选择数量增加时补充任意稀有度的祝福
        if (delta > 0)
        {
            // Adds delta cards of any rarity that exclude everything already drawn; e.g. delta +1
            // adds one card.
            result.AddRange(Draw(delta, null, chosen));
        }

        return result;
    }

    /// <summary>
    /// 抽取未拥有的祝福，排除 exclude
    /// </summary>
    private List<BlessingSO> Draw(int count, BlsRarity? rarity, HashSet<BlessingSO> exclude)
    {
        if (count <= 0) return new List<BlessingSO>();

        var manager = BlessingManager.Instance;
        // Asks for extra blessings to make up for the excluded ones that get filtered out; e.g.
        // count 2 with 3 excluded requests 5.
        int drawCount = count + exclude.Count;
        var drawn = rarity.HasValue
            ? manager.GetRandomNewBlessings(drawCount, rarity.Value)
            : manager.GetRandomNewBlessings(drawCount);
        if (drawn == null) return new List<BlessingSO>();

        // Nulls, excluded entries and duplicates are removed before taking count, so the result is
        // shorter than count when few new blessings remain.
        return drawn.Where(b => b != null && !exclude.Contains(b)).Distinct().Take(count).ToList();
    }

    /// <summary>
    /// ChoosableBlessingCount 属性相对基础值的修正（例如摆烂躺平咕呱钟 -1）
    /// </summary>
    private int GetChoiceCountDelta()
    {
        if (AttributeManager.Instance == null) return 0;
        int choosable = AttributeManager.Instance.GetIntAttribute("ChoosableBlessingCount");
        // 属性未注册时返回 0，此时不做修正
        if (choosable <= 0) return 0;
        // Example: an attribute value of 2 against a base of 3 gives -1; a larger value gives a
        // positive delta that adds cards.
        return choosable - GameAttributes.ChoosableBlessingCount;
    }
}
