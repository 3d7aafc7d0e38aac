/*
 * Gives plants a crit-damage buff while they hold shields. Shield-gained events add the buff once
 * per plant and track the plant in a set. Shield-broken events remove the buff and the tracking
 * entry only when the plant has no shields left. Deactivate unsubscribes and strips the buff from
 * every tracked plant before emptying the set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 构筑•迸发 - 修饰实例
/// 法则效果：持盾植物暴击伤害修饰
/// </summary>
[System.Serializable]
public class PreservationBurstEnhancement : Enhancement
{
    private float critDamageBonus;
    /// <summary>
    /// Plants that currently hold this buff; it stops a second buff when a plant gains another
    /// shield.
    /// </summary>
    private HashSet<Entity> entitiesWithBuff = new HashSet<Entity>();

    public PreservationBurstEnhancement(EnhancementSO template) : base(template)
    {
        // The template must be a PreservationBurstEnhancementSO; with any other type the cast
        // gives null and reading its field throws.
        PreservationBurstEnhancementSO so = template as PreservationBurstEnhancementSO;
        critDamageBonus = so.critDamageBonus;
    }

    public override void Activate()
    {
        // 监听护盾获得和破碎事件
        EventHandler.OnShieldGainedEvent += OnShieldGained;
        EventHandler.OnShieldBrokenEvent += OnShieldBroken;
        Debug.Log($"[构筑•迸发] 激活 - 持有护盾时暴击伤害提高{critDamageBonus}%");
    }

    public override void Deactivate()
    {
        // 取消监听事件
        EventHandler.OnShieldGainedEvent -= OnShieldGained;
        EventHandler.OnShieldBrokenEvent -= OnShieldBroken;
        // Remove the buff from every tracked plant before clearing the set.
        foreach (Entity entity in entitiesWithBuff)
        {
            if (entity is Plant plant && plant != null)
                plant.RemoveBuffByName("构筑•迸发");
        }
        entitiesWithBuff.Clear();
        Debug.Log($"[构筑•迸发] 停用");
    }

    private void OnShieldGained(Entity entity, Entity provider, int shieldAmount)
    {
        if (entity is not Plant plant) return;
        
        ApplyCritDamageBuff(plant);
    }

    private void OnShieldBroken(Entity entity, Shield shield)
    {
        if (entity is not Plant plant) return;
        
        // 检查是否已没有护盾
        if (plant.GetAttachedShields().Count == 0)
        {
            // Leaving the set lets a later shield grant the buff again.
            plant.RemoveBuffByName("构筑•迸发");
            entitiesWithBuff.Remove(plant);
        }
    }

    private void ApplyCritDamageBuff(Plant plant)
    {
        // The buff is created static with zero duration; this class removes it itself when shields
        // run out or on Deactivate.
        if (entitiesWithBuff.Contains(plant))
            return; // 已经添加过Buff
        
        // 创建常驻Buff
        Buff buff = new Buff
        {
            buffName = "构筑•迸发",
            description = $"暴击伤害提高{critDamageBonus}%",
            isStatic = true,
            duration = 0f,
            remainingDuration = 0f,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.Independent,
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.CritDamage, ModifierType.FlatAdd, critDamageBonus, -1)
            }
        };
        
        // The plant is added to the set only after ApplyBuff, so each tracked plant matches one
        // applied buff.
        plant.ApplyBuff(buff);
        entitiesWithBuff.Add(plant);
    }

}
