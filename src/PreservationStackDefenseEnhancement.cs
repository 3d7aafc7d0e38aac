/*
 * Gives each friendly entity that finishes initializing while this is active a percent-defense
 * buff. Its stack count equals the player's number of blessings on the 存护 path.
 * GetPreservationBlessingCount reads that count at initialization, so entities initialized earlier
 * and blessings gained later do not change existing buffs here. Deactivate only unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 构筑·聚塑 - 存护路径祝福越多，植物的防御力越高
/// 通过 Buff 实现，每个存护祝福提供基于百分比的防御力加成
/// </summary>
[System.Serializable]
public class PreservationStackDefenseEnhancement : Enhancement
{
    private float defensePercentPerBlessing;
    /// <summary>
    /// Stack limit handed to the buff; the template default is 6.
    /// </summary>
    private int maxStacks;

    public PreservationStackDefenseEnhancement(EnhancementSO template) : base(template)
    {
        var stackTemplate = template as PreservationStackDefenseEnhancementSO;
        defensePercentPerBlessing = stackTemplate.defensePercentPerBlessing;
        maxStacks = stackTemplate.maxStacks;
    }

    public override void Activate()
    {
        EventHandler.EntityFullyInitializedEvent += OnEntityInitialized;
        Debug.Log($"[构筑•聚塑] 激活 - 每个存护祝福提供{defensePercentPerBlessing}%防御力，最多{maxStacks}层");
    }
    
    public override void Deactivate()
    {
        EventHandler.EntityFullyInitializedEvent -= OnEntityInitialized;
        Debug.Log("[构筑•聚塑] 停用");
    }
    
    private void OnEntityInitialized(Entity entity)
    {
        // 只处理友军实体
        if (entity.CurrentFaction != Faction.Plant) return;

        ApplyDefenseBuffToEntity(entity);
    }

    /// <summary>
    /// 获取存护路径祝福数量
    /// </summary>
    /// <returns>存护祝福数量</returns>
    protected int GetPreservationBlessingCount()
    {
        // Without a BlessingManager the count is 0.
        if (BlessingManager.Instance == null) return 0;
        var allBlessings = BlessingManager.Instance.GetPlayerBlessings();
        int preservationCount = 0;
        foreach (var blessing in allBlessings)
        {
            // Blessings with no path asset are skipped rather than counted.
            if (blessing != null && blessing.PathSO != null &&
                blessing.PathSO.PathEnum == Paths.存护)
            {
                preservationCount++;
            }
        }
        return preservationCount;
    }

    /// <summary>
    /// 应用防御力 Buff
    /// </summary>
    private void ApplyDefenseBuffToEntity(Entity entity)
    {
        // Example: 3 matching blessings create the buff with currentStacks 3, maxStacks 6 and a 6%
        // PercentAdd defense modifier. With no matching blessings the buff is still applied, with
        // currentStacks 0.
        int preservationCount = GetPreservationBlessingCount();
        Buff defenseBuff = new Buff
        {
            buffName = "构筑•聚塑",
            description = $"防御力提高{defensePercentPerBlessing:F1}%",
            isStatic = true,
            duration = 0,
            remainingDuration = 0,
            maxStacks = maxStacks,
            currentStacks = preservationCount,
            stackType = BuffStackType.AddStack,
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.Defense, ModifierType.PercentAdd,
                    defensePercentPerBlessing, -1)
            }
        };
        entity.ApplyBuff(defenseBuff);
    }
}
