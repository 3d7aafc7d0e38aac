/*
 * Registers a zero integer multiplier on the EnableBattleFragmentReward attribute while active,
 * keyed by this instance's uniqueId, and removes that same entry on deactivation. The asset adds
 * no fields, so every instance behaves the same.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "因果扰动咕呱钟Enhancement", menuName = "增强效果/奇物/因果扰动咕呱钟")]
public class CausalDisturbanceClockEnhancementSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new CausalDisturbanceClockEnhancement(this);
    }
}
public class CausalDisturbanceClockEnhancement : CurioEnhancement
{
    public CausalDisturbanceClockEnhancement(EnhancementSO template) : base(template)
    {   
    }

    public override void Activate()
    {
        AttributeManager.Instance.AddIntMultiplier(
            "EnableBattleFragmentReward",
            multiplier: 0f,
            this.uniqueId
        );
    }

    public override void Deactivate()
    {
        AttributeManager.Instance.RemoveIntMultiplier(
            "EnableBattleFragmentReward",
            this.uniqueId
        );
    }
}
