/*
 * Grants plants a flat crit-rate buff while they hold shields. Activate subscribes to the
 * shield-gained and shield-broken events. A gain adds one buff per plant, and entitiesWithBuff
 * records it so repeat gains do not stack it. A break removes the buff once the plant reports no
 * attached shields. Deactivate unsubscribes and strips the buff from every plant in the set.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 构筑·专注 - 战斗中持有护盾时，自身暴击率提升 X%
/// </summary>
[System.Serializable]
public class PreservationFocusEnhancement : Enhancement
{
    private float critRateBonus;
    /// <summary>
    /// Plants currently holding this buff and the only duplicate check. If the buff is removed by
    /// name elsewhere while the plant stays in this set, later shield gains will not reapply it.
    /// </summary>
    private HashSet<Entity> entitiesWithBuff = new HashSet<Entity>();
    
    public PreservationFocusEnhancement(EnhancementSO template) : base(template)
    {
        PreservationFocusEnhancementSO focusTemplate = template as PreservationFocusEnhancementSO;
        // The cast is not null-checked, so the template passed in must be a
        // PreservationFocusEnhancementSO.
        critRateBonus = focusTemplate.critRateBonus;
    }
    
    public override void Activate()
    {
        // 订阅护盾生成/破碎事件
        EventHandler.OnShieldGainedEvent += OnShieldGained;
        EventHandler.OnShieldBrokenEvent += OnShieldBroken;
        
        Debug.Log($"[构筑•专注] 激活 - 持有护盾时暴击率提高{critRateBonus}%");
    }
    
    public override void Deactivate()
    {
        // 取消订阅
        EventHandler.OnShieldGainedEvent -= OnShieldGained;
        EventHandler.OnShieldBrokenEvent -= OnShieldBroken;
        
        // Removes the buff from every tracked plant before clearing the set.
        foreach (Entity entity in entitiesWithBuff)
        {
            // The null comparison goes through UnityEngine.Object equality, which also treats
            // destroyed plants as null, so plants destroyed since being buffed are skipped.
            if (entity is Plant plant && plant != null)
                plant.RemoveBuffByName("构筑•专注");
        }
        // Clearing means a later Activate starts with no plants marked, so buffs are applied again
        // on the next shield gain.
        entitiesWithBuff.Clear();
        
        Debug.Log("[构筑•专注] 停用");
    }
    
    /// <summary>
    /// 护盾生成事件回调
    /// </summary>
    /// <param name="entity">实体</param>
    /// <param name="provider">提供者</param>
    private void OnShieldGained(Entity entity, Entity provider, int shieldAmount)
    {
        // 只处理植物
        Plant plant = entity as Plant;
        if (plant == null) return;
        
        // 应用暴击率加成
        ApplyCritRateBuff(plant);
    }
    
    /// <summary>
    /// 护盾破碎事件回调
    /// </summary>
    /// <param name="entity">实体</param>
    /// <param name="shield">破碎的护盾</param>
    private void OnShieldBroken(Entity entity, Shield shield)
    {
        // 只处理植物
        Plant plant = entity as Plant;
        if (plant == null) return;
        
        // 检查是否还有护盾
        if (plant.GetAttachedShields().Count == 0)
        {
            // 没有护盾了，移除Buff
            plant.RemoveBuffByName("构筑•专注");
            // Dropping the plant from the set is what lets its next shield gain buff it again.
            entitiesWithBuff.Remove(plant);
        }
    }
    
    /// <summary>
    /// 为植物应用暴击率加成
    /// </summary>
    /// <param name="plant">目标植物</param>
    private void ApplyCritRateBuff(Plant plant)
    {
        // 检查是否已经应用过
        if (entitiesWithBuff.Contains(plant)) return;
        
        // 创建暴击率增益
        Buff critBoost = new Buff
        {
            buffName = "构筑•专注",
            description = $"暴击率提高{critRateBonus}%",
            isStatic = true,
            duration = 0,
            remainingDuration = 0,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.Independent,
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.CritRate, ModifierType.FlatAdd, critRateBonus, -1)
            }
        };
        
        // This is a static buff with duration 0 and one stack. Its modifier adds critRateBonus as
        // a flat amount, so the default 38 adds 38 to CritRate.
        plant.ApplyBuff(critBoost);
        entitiesWithBuff.Add(plant);
    }
}
