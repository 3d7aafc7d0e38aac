/*
 * Keeps a flat damage-reduction buff on plants while they hold shields. A shield gain applies the
 * buff unless the plant already has one with that name. A shield break removes it once the plant
 * has no attached shields. No set of plants is kept, because the plant's own buff list serves as
 * the duplicate check. Deactivate only unsubscribes, so buffs already applied stay on their
 * plants.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 构筑·坚定 - 战斗中持有护盾时，受到伤害降低 X%
/// </summary>
[System.Serializable]
public class PreservationResolveEnhancement : Enhancement
{
    private float damageReduction;
    
    public PreservationResolveEnhancement(EnhancementSO template) : base(template)
    {
        PreservationResolveEnhancementSO resolveTemplate = template as PreservationResolveEnhancementSO;
        // The cast is not null-checked, so the template must be a
        // PreservationResolveEnhancementSO.
        damageReduction = resolveTemplate.damageReduction;
    }
    
    public override void Activate()
    {
        // 订阅护盾生成/破碎事件
        EventHandler.OnShieldGainedEvent += OnShieldGained;
        EventHandler.OnShieldBrokenEvent += OnShieldBroken;
        
        Debug.Log($"[构筑•坚定] 激活 - 持有护盾时受到伤害降低{damageReduction}%");
    }
    
    public override void Deactivate()
    {
        // 取消订阅
        EventHandler.OnShieldGainedEvent -= OnShieldGained;
        EventHandler.OnShieldBrokenEvent -= OnShieldBroken;
        
        Debug.Log("[构筑•坚定] 停用");
    }
    
    /// <summary>
    /// 护盾生成事件回调
    /// </summary>
    private void OnShieldGained(Entity entity, Entity provider, int shieldAmount)
    {
        // 只处理植物
        Plant plant = entity as Plant;
        if (plant == null) return;
        
        // 增加减伤 Buff（会自动去重）
        ApplyDamageReductionBuff(plant);
    }
    
    /// <summary>
    /// 护盾破碎事件回调
    /// </summary>
    private void OnShieldBroken(Entity entity, Shield shield)
    {
        // 只处理植物
        Plant plant = entity as Plant;
        if (plant == null) return;
        
        // 如果还有护盾，保留减伤 Buff
        if (plant.GetAttachedShields().Count == 0)
        {
            // 移除减伤 Buff（只移除自己的）
            plant.RemoveBuffByName("构筑•坚定");
        }
    }
    
    /// <summary>
    /// 为植物应用减伤 Buff（已存在时不重复添加）
    /// </summary>
    private void ApplyDamageReductionBuff(Plant plant)
    {
        // 检查是否已经有自己的减伤 Buff
        if (plant.GetBuffsByName("构筑•坚定").Count > 0) return;

        // With the default 16, the modifier adds 16 to DamageReduction as a flat amount. The buff
        // is static with duration 0 and a single stack.
        Buff resolveBuff = new Buff
        {
            buffName = "构筑•坚定",
            description = $"持有护盾时受到伤害降低{damageReduction}%",
            isStatic = true,
            duration = 0,
            remainingDuration = 0,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.Independent,  // 独立
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.DamageReduction, ModifierType.FlatAdd, damageReduction, -1)
            }
        };

        // Applied once per plant; later shield gains stop at the name check above and add nothing.
        plant.ApplyBuff(resolveBuff);
        Debug.Log($"[构筑•坚定] 为 {plant.name} 添加减伤 Buff，减伤 {damageReduction}%");
    }
}
