/*
 * Turns a CurioSelectionConfig into a round of CurioSelectableItem cards drawn from curios the
 * player does not own. It grants the chosen curio through CurioManager without an animation. When
 * the config fixes no type, RollType picks Positive or Negative at random. It switches to the
 * other type only when the rolled type has no curio that can be randomly drawn and the other type
 * does. An invalid config or a missing CurioManager gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 奇物选择项提供者：按配置从未拥有的奇物中生成每轮卡片，并把玩家选中的奇物授予玩家。
/// </summary>
public class CurioSelectionProvider : ISelectionProvider
{
    public List<ISelectableItem> GenerateItems(ISelectionConfig config, bool forceRefresh)
    {
        var items = new List<ISelectableItem>();
        var curioConfig = config as CurioSelectionConfig;
        var manager = CurioManager.Instance;
        if (curioConfig == null || manager == null)
        {
            Debug.LogWarning("[CurioSelectionProvider] 配置无效或 CurioManager 不存在，无法生成奇物卡片");
            return items;
        }

        // Counts below 1 are raised to 1, so a config Count of 0 still asks for one card.
        int count = Mathf.Max(1, curioConfig.Count);
        CurioType type = curioConfig.SpecificType ?? RollType(manager);

        // The pool may hold fewer curios than count, so a round can have fewer cards, or none.
        var curios = manager.GetRandomNewCurios(count, type) ?? new List<CurioSO>();
        foreach (var curio in curios.Where(c => c != null))
        {
            items.Add(new CurioSelectableItem(curio));
        }

        return items;
    }

    public void ConfirmSelection(ISelectableItem item)
    {
        // Accepts a CurioSelectableItem, or any item whose GetItemData returns a CurioSO.
        var curio = (item as CurioSelectableItem)?.GetCurio() ?? item?.GetItemData() as CurioSO;
        if (curio == null)
        {
            Debug.LogWarning("[CurioSelectionProvider] 选中的项目不是奇物");
            return;
        }

        if (CurioManager.Instance == null)
        {
            Debug.LogError("[CurioSelectionProvider] CurioManager 不存在，无法授予奇物");
            return;
        }

        CurioManager.Instance.AddCurioToPlayer(curio, false);
        Debug.Log($"[CurioSelectionProvider] 玩家选择了奇物: {curio.CurioName}");
    }

    /// <summary>
    /// 不限定类型时随机决定本轮奇物类型；抽到的类型已无可选奇物时换成另一种
    /// </summary>
    private CurioType RollType(CurioManager manager)
    {
        System.Random random = SeedManager.Instance != null
            ? SeedManager.Instance.CreateSystemRandom("CurioChooseType")
            : new System.Random();

        CurioType type = random.Next(2) == 0 ? CurioType.Positive : CurioType.Negative;
        CurioType other = type == CurioType.Positive ? CurioType.Negative : CurioType.Positive;
        // If neither type has a drawable curio, the rolled type is kept and the round comes out
        // empty.
        if (!HasRandomCandidate(manager, type) && HasRandomCandidate(manager, other))
        {
            type = other;
        }
        return type;
    }

    private bool HasRandomCandidate(CurioManager manager, CurioType type)
    {
        return manager.GetAvailableCurios(type).Any(c => !c.cannotBeRandomlySelected);
    }
}
