/*
 * Weakens plants while active. Each entity whose CurrentFaction is Plant gets a negative-typed
 * buff with a PercentAdd Attack modifier of attackReduction as it finishes initializing. The
 * configured value is already negative (-20 by default), so it is passed on as is rather than
 * subtracted. The handler is subscribed only from Activate to Deactivate.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 生锈的咕呱
/// 减少植物单位20%攻击力
/// </summary>
[CreateAssetMenu(fileName = "锈蚀咕呱钟Enhancement", menuName = "增强效果/奇物/锈蚀咕呱钟")]
public class RustClockEnhancementSO : EnhancementSO
{
    [Header("锈蚀咕呱钟配置")]
    public float attackReduction = -20f;
    
    public override Enhancement CreateInstance()
    {
        return new RustClockEnhancement(this);
    }
}

/// <summary>
/// 锈蚀的咕呱钟实现
/// 战斗中对所有植物施加攻击力减少
/// </summary>
public class RustClockEnhancement : CurioEnhancement
{
    private float attackReduction;
    
    public RustClockEnhancement(EnhancementSO template) : base(template)
    {
        var rustTemplate = template as RustClockEnhancementSO;
        // Copied once from the RustClockEnhancementSO template, so the cast must succeed.
        attackReduction = rustTemplate.attackReduction;
    }
    
    public override void Activate()
    {
        // 注册到 EntityFullyInitializedEvent 以确保植物生成时获得效果
        EventHandler.EntityFullyInitializedEvent += OnEntityInitialized;
    }
    
    public override void Deactivate()
    {
        EventHandler.EntityFullyInitializedEvent -= OnEntityInitialized;
    }
    
    private void OnEntityInitialized(Entity entity)
    {
        // Selection goes by faction, not by the Plant type, so any entity that reports the Plant
        // faction is affected.
        if (entity.CurrentFaction == Faction.Plant)
        {
            ApplyAttackReduction(entity);
        }
    }
    
    private void ApplyAttackReduction(Entity entity)
    {
        // 作为负面效果添加
        Buff rustBuff = new Buff
        {
            buffName = "锈蚀咕呱钟",
            description = $"攻击力减少{attackReduction}%",
            isStatic = true,
            duration = 0,
            remainingDuration = 0,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.Independent,
            expireType = BuffExpireType.RemoveAll,
            buffType = BuffType.Negative,  // 标记为负面效果
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.Attack, ModifierType.PercentAdd, attackReduction)
            }
        };
        // One single-stack buff is applied per initialization event. Its zero duration and
        // isStatic flag match the other curios' buffs.
        entity.ApplyBuff(rustBuff);
    }
}
