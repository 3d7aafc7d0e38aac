/*
 * An enhancement that, while active, gives a Plant-faction shield provider an extra shield based
 * on each shield it grants to another entity. Activate and Deactivate attach and detach
 * OnShieldGained on EventHandler.OnShieldGainedEvent, so they must be called in pairs or bonuses
 * are granted more than once.
 */
using UnityEngine;
using System;

[Serializable]
public class PreservationSubCrystalEnhancement : Enhancement
{

    private float selfShieldPercent;
    private ShieldType shieldType;

    public PreservationSubCrystalEnhancement(EnhancementSO template) : base(template)
    {
        var config = template as PreservationSubCrystalEnhancementSO;
        selfShieldPercent = config.selfShieldPercent;
        shieldType = config.shieldType;
    }

    public override void Activate()
    {
        // 订阅为我方提供护盾事件
        EventHandler.OnShieldGainedEvent += OnShieldGained;

        Debug.Log($"[星间构筑•亚共晶体] 激活 - 为我方提供护盾时，自身获得{selfShieldPercent}%的护盾");
    }

    public override void Deactivate()
    {
        EventHandler.OnShieldGainedEvent -= OnShieldGained;

        Debug.Log($"[星间构筑•亚共晶体] 停用");
    }

    private void OnShieldGained(Entity entity, Entity provider, int shieldAmount)
    {
        // 检查提供者是否存在
        if (provider == null)
            return;

        // 检查是否为植物
        if (provider.CurrentFaction != Faction.Plant)
            return;

        // 计算额外护盾量：原护盾量 × 自身护盾百分比
        int selfShieldAmount = Mathf.RoundToInt(shieldAmount * selfShieldPercent / 100f);

        // Shields a provider gives itself are skipped, and the bonus shield is added with null as
        // the provider argument. For example, shieldAmount 200 with selfShieldPercent 25 gives 50,
        // while a small shield can round to 0 and grant nothing.
        if (selfShieldAmount > 0 && provider != null && provider != entity)
        {
            // 为提供者自身增加护盾
            provider.AddShield(shieldType, selfShieldAmount, null);
            Debug.Log($"[星间构筑•亚共晶体] {provider} 提供护盾时自身获得{selfShieldAmount}护盾");
        }
    }
}
