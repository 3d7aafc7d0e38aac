using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 祝福选择项提供者：按配置从未拥有的祝福中生成每轮卡片，并把玩家选中的祝福授予玩家。
/// </summary>
public class BlessingSelectionProvider : ISelectionProvider
{
    /// <summary>
    /// 上一次生成的卡片，重置或下一轮时尽量避开
    /// </summary>
    private List<ISelectableItem> lastItems = new List<ISelectableItem>();
    private ISelectionConfig lastConfig;

    public List<ISelectableItem> GenerateItems(ISelectionConfig config, bool forceRefresh)
    {
        if (!forceRefresh && config == lastConfig && lastItems.Count > 0)
        {
            return new List<ISelectableItem>(lastItems);
        }

        var items = new List<ISelectableItem>();
        var blessingConfig = config as BlessingSelectionConfig;
        var generation = blessingConfig?.GenerationConfig;
        if (generation == null || BlessingManager.Instance == null)
        {
            Debug.LogWarning("[BlessingSelectionProvider] 配置无效或 BlessingManager 不存在，无法生成祝福卡片");
            return items;
        }

        var previous = new HashSet<BlessingSO>(lastItems
            .OfType<BlessingSelectableItem>()
            .Select(i => i.GetBlessing())
            .Where(b => b != null));

        int delta = GetChoiceCountDelta();
        List<BlessingSO> blessings;
        switch (generation.Type)
        {
            case GenerationType.SpecificRarity:
                blessings = Draw(Mathf.Max(1, generation.Count + delta), generation.Rarity, previous, new HashSet<BlessingSO>());
                break;
            case GenerationType.RarityDistribution:
                blessings = DrawByDistribution(generation, delta, previous);
                break;
            default:
                blessings = Draw(Mathf.Max(1, generation.Count + delta), null, previous, new HashSet<BlessingSO>());
                break;
        }

        foreach (var blessing in blessings)
        {
            items.Add(new BlessingSelectableItem(blessing, blessingConfig.ShowEnhanced));
        }

        lastConfig = config;
        lastItems = new List<ISelectableItem>(items);
        return items;
    }

    public void ConfirmSelection(ISelectableItem item)
    {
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
            manager.EnhanceBlessingsForPlayer(new List<BlessingSO> { blessing }, BlessingEffectEvent.EffectMode.None);
        }

        Debug.Log($"[BlessingSelectionProvider] 玩家选择了祝福: {blessing.BlessingName}");
    }

    private List<BlessingSO> DrawByDistribution(BlessingGenerationConfig generation, int delta, HashSet<BlessingSO> previous)
    {
        var result = new List<BlessingSO>();
        var requirements = generation.Distribution?.Requirements?
            .Where(r => r != null && r.Count > 0)
            .Select(r => new RarityRequirement(r.Rarity, r.Count))
            .ToList() ?? new List<RarityRequirement>();

        // 选择数量修正：减少时从低星级开始扣除，至少保留一张
        int total = requirements.Sum(r => r.Count);
        int toRemove = delta < 0 ? Mathf.Min(-delta, Mathf.Max(0, total - 1)) : 0;
        foreach (var requirement in requirements.OrderBy(r => r.Rarity))
        {
            if (toRemove <= 0) break;
            int removed = Mathf.Min(requirement.Count, toRemove);
            requirement.Count -= removed;
            toRemove -= removed;
        }

        var chosen = new HashSet<BlessingSO>();
        foreach (var requirement in requirements)
        {
            if (requirement.Count <= 0) continue;
            var drawn = Draw(requirement.Count, requirement.Rarity, previous, chosen);
            result.AddRange(drawn);
            chosen.UnionWith(drawn);
        }

        // 选择数量增加时补充任意稀有度的祝福
        if (delta > 0)
        {
            result.AddRange(Draw(delta, null, previous, chosen));
        }

        return result;
    }

    /// <summary>
    /// 抽取未拥有的祝福，排除 exclude，优先避开上一次出现过的
    /// </summary>
    private List<BlessingSO> Draw(int count, BlsRarity? rarity, HashSet<BlessingSO> previous, HashSet<BlessingSO> exclude)
    {
        var result = new List<BlessingSO>();
        if (count <= 0) return result;

        var manager = BlessingManager.Instance;
        int drawCount = count + previous.Count + exclude.Count;
        var drawn = rarity.HasValue
            ? manager.GetRandomNewBlessings(drawCount, rarity.Value)
            : manager.GetRandomNewBlessings(drawCount);
        if (drawn == null) return result;

        var candidates = drawn.Where(b => b != null && !exclude.Contains(b)).Distinct().ToList();

        // 抽取顺序已随机，先取未在上一次出现的，不够再用出现过的补足
        result.AddRange(candidates.Where(b => !previous.Contains(b)).Take(count));
        if (result.Count < count)
        {
            result.AddRange(candidates.Where(b => previous.Contains(b)).Take(count - result.Count));
        }

        return result;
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
        return choosable - GameAttributes.ChoosableBlessingCount;
    }
}
