/*
 * While active, adds defenseToCounterPercent to the global CounterDamageFromDefensePercent
 * attribute under this instance's uniqueId. Resonance transfer adds that value / 100 times the
 * target's total defense, so 60 against 50 defense adds 30.
 */
using UnityEngine;

/// <summary>
/// 星间构筑·固溶强化 - 使"反震伤害"额外增加防御力的 X%
/// </summary>
[System.Serializable]
public class PreservationSolidSolutionEnhancement : Enhancement
{
    private float counterPercentToAdd;

    public PreservationSolidSolutionEnhancement(EnhancementSO template) : base(template)
    {
        var solidTemplate = template as PreservationSolidSolutionEnhancementSO;
        counterPercentToAdd = solidTemplate.defenseToCounterPercent;
    }

    public override void Activate()
    {
        AttributeManager.Instance.AddFloatModifier("CounterDamageFromDefensePercent", counterPercentToAdd, uniqueId);
        Debug.Log($"[星间构筑•固溶强化] 激活 - 将反震根据防御力倍率增加 {counterPercentToAdd} 百分比点（来源ID: {uniqueId}）");
    }

    public override void Deactivate()
    {
        // Uses the same uniqueId as Activate, so only this instance's contribution is removed.
        AttributeManager.Instance.RemoveFloatModifier("CounterDamageFromDefensePercent", uniqueId);
        Debug.Log("[星间构筑•固溶强化] 停用 - 移除反震根据防御力倍率修改（来源ID: " + uniqueId + "）");
    }
}
