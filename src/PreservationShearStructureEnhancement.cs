/*
 * While active, adds counterDamageBonus to the global CounterDamageMultiplier attribute under this
 * instance's uniqueId. The resonance-transfer counter damage reads that attribute as a percentage.
 */
using UnityEngine;

/// <summary>
/// 星间构筑·切变结构 - 使"反震伤害"增加 X%
/// </summary>
[System.Serializable]
public class PreservationShearStructureEnhancement : Enhancement
{
    private float counterDamageBonus;

    public PreservationShearStructureEnhancement(EnhancementSO template) : base(template)
    {
        var shearTemplate = template as PreservationShearStructureEnhancementSO;
        counterDamageBonus = shearTemplate.counterDamageBonus;
    }

    public override void Activate()
    {
        // 应用反击伤害乘数加成
        AttributeManager.Instance.AddFloatModifier("CounterDamageMultiplier", counterDamageBonus, uniqueId);
        Debug.Log($"[星间构筑•切变结构] 激活 - 反震伤害提高{counterDamageBonus}%");
    }

    public override void Deactivate()
    {
        // Removal is keyed by uniqueId, so it takes away only the entry added in Activate.
        AttributeManager.Instance.RemoveFloatModifier("CounterDamageMultiplier", uniqueId);
        Debug.Log("[星间构筑•切变结构] 停用");
    }
}
