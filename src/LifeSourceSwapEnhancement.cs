/*
 * Lets Plant units survive fatal damage a limited number of times across the whole team. While
 * active, the runtime instance handles OnFatalDamageEvent. When a Plant is about to die and the
 * shared counter is below the limit, it clears the plant's buffs and shields, heals part of its
 * total health, plays a revive effect and returns true to intercept the damage. The counter resets
 * on Activate and Deactivate.
 */
using UnityEngine;
using System;

/// <summary>
/// 命源置换数据 (T2增强)
/// </summary>
[CreateAssetMenu(fileName = "LifeSourceSwapEnhancementSO", menuName = "增强效果/毁灭/命源置换")]
public class LifeSourceSwapEnhancementSO : EnhancementSO
{
    [Header("命源置换配置")]
    [Tooltip("全队最多触发次数")]
    public int maxTriggers = 2;
    
    [Tooltip("复活后恢复的生命值百分比")]
    public float reviveHealthPercentage = 15f;
    
    public override Enhancement CreateInstance()
    {
        return new LifeSourceSwapEnhancement(this);
    }
}

/// <summary>
/// 命源置换运行时实现
/// </summary>
[System.Serializable]
public class LifeSourceSwapEnhancement : Enhancement
{
    private int maxTriggers;
    private float reviveHealthPercentage;
    /// <summary>
    /// A single counter shared by all plants, not one per unit.
    /// </summary>
    private int currentTriggers;

    public LifeSourceSwapEnhancement(EnhancementSO template) : base(template)
    {
        LifeSourceSwapEnhancementSO so = template as LifeSourceSwapEnhancementSO;
        maxTriggers = so.maxTriggers;
        reviveHealthPercentage = so.reviveHealthPercentage;
        currentTriggers = 0;
    }

    public override void Activate()
    {
        // 注册事件监听器
        EventHandler.OnFatalDamageEvent += OnFatalDamage;
        currentTriggers = 0;
        Debug.Log($"[命源置换] 激活 - 全队最多触发{maxTriggers}次");
    }

    public override void Deactivate()
    {
        // 注销事件监听器
        EventHandler.OnFatalDamageEvent -= OnFatalDamage;
        currentTriggers = 0;
        Debug.Log($"[命源置换] 停用");
    }

    private bool OnFatalDamage(Entity entity, DamageResult damageInfo)
    {
        // Returning false lets the fatal damage proceed.
        if (entity == null || entity.CurrentFaction != Faction.Plant)
        {
            return false;
        }

        // 检查是否达到触发上限
        if (currentTriggers >= maxTriggers)
        {
            Debug.Log($"[命源置换] 触发次数已达上限({maxTriggers})");
            return false;
        }

        // 执行复活逻辑
        currentTriggers++;

        // 清除所有负面状态
        entity.ClearAllBuffs();
        // After buffs and shields are cleared, the heal restores totalHealth ×
        // reviveHealthPercentage / 100; for example, 2000 × 15 / 100 = 300.
        entity.ClearAllShields();

        // 恢复指定比例生命值
        entity.Heal(entity.attributes.totalHealth * (reviveHealthPercentage / 100f), null);

        // 播放复活特效
        entity.gameObject.SpawnEffect(EffectType.PlantRevive);

        Debug.Log($"[命源置换] {entity.name} 触发复活！剩余次数: {maxTriggers - currentTriggers}");

        return true; // 返回true表示拦截致命伤害
    }
}
