/*
 * Grants the curios listed on the asset, skipping null entries and ones the player already owns,
 * and hands the rest to CurioManager in one batch with the chosen display mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "效果/Grant Specific Curios", fileName = "GrantSpecificCuriosSO")]
public class GrantSpecificCuriosSO : EffectComponentSO
{
    [Header("指定要授予的奇物 (在 Inspector 指定)")]
    [Tooltip("将要直接授予玩家的 CurioSO 列表")]
    public List<CurioSO> curios = new List<CurioSO>();

    [Tooltip("效果展示模式（None/Sequential/Unified）")]
    public CurioEffectEvent.EffectMode effectMode = CurioEffectEvent.EffectMode.Unified;

    public override void ApplyEffect()
    {
        var cm = CurioManager.Instance;

        // 过滤列表中的无效项，并只保留尚未拥有的奇物
        var toAdd = curios.Where(c => c != null && !cm.HasCurio(c)).ToList();

        // Nothing is added when every entry is null or already owned. Two copies of an unowned
        // curio both pass the filter, because ownership is checked before any adding.
        if (toAdd.Count == 0)
        {
            Debug.Log("[GrantSpecificCuriosSO] 无需添加奇物（可能玩家已拥有所有指定奇物）。");
            return;
        }

        // 使用 CurioManager 批量添加，并按照指定的展示模式触发演出
        cm.AddCuriosToPlayer(toAdd, effectMode);

        Debug.Log($"[GrantSpecificCuriosSO] 已授予玩家 {toAdd.Count} 个奇物: " + string.Join(", ", toAdd.Select(c => c.CurioName)));
    }
}
