/*
 * An immutable record of one explosion, passed through EventHandler.CallExplosionEvent; every
 * property is set only by the constructor. The radius and damage type are copied out of the effect
 * SO, with fallbacks when it is null. TriggerTime stores Time.time at construction. The helper
 * methods answer counts and membership from the two entity lists. ToSimplified copies the scalar
 * fields into ExplosionEventDataSimplified.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 爆炸事件数据类
/// 包含爆炸相关的所有信息，用于事件处理
/// </summary>
public class ExplosionEventData
{
    /// <summary>
    /// 爆炸发生的位置
    /// </summary>
    public Vector2 Position { get; private set; }

    /// <summary>
    /// 视觉效果的位置
    /// </summary>
    public Vector2 VisualPosition { get; private set; }

    /// <summary>
    /// 爆炸造成的伤害量
    /// </summary>
    public int Damage { get; private set; }
    
    /// <summary>
    /// 原始伤害量
    /// </summary>
    public int OriginalDamage { get; private set; }

    /// <summary>
    /// 发射爆炸的单位敌我阵营
    /// </summary>
    public Faction ExplosionFaction { get; private set; }

    /// <summary>
    /// 来源Entity的实际阵营（用于判断反应堆节点的视觉显示）
    /// </summary>
    public Faction AttackFaction { get; private set; }

    /// <summary>
    /// 爆炸效果数据
    /// </summary>
    public ExplosionEffectSO EffectData { get; private set; }

    /// <summary>
    /// 造成伤害的半径
    /// </summary>
    public float CollisionRadius { get; private set; }

    /// <summary>
    /// 伤害类型
    /// </summary>
    public DamageType DamageType { get; private set; }

    /// <summary>
    /// 爆炸检测范围内的所有实体
    /// </summary>
    public List<Entity> AffectedEntities { get; private set; }

    /// <summary>
    /// 实际受到伤害的实体
    /// </summary>
    public List<Entity> DamagedEntities { get; private set; }

    /// <summary>
    /// 爆炸组件引用
    /// </summary>
    public ExplosionEffect ExplosionComponent { get; private set; }

    /// <summary>
    /// 触发时间戳
    /// </summary>
    public float TriggerTime { get; private set; }
    /// <summary>
    /// 爆炸来源实体（如炸弹、治疗核心等）
    /// </summary>
    public Entity SourceEntity { get; private set; }

    /// <summary>
    /// 属性覆盖器（用于破晓之炎暴击等场景）
    /// </summary>
    public DamageCalculator.AttributeOverride AttributeOverride { get; private set; }

    /// <summary>
    /// 构造函数
    /// </summary>
    public ExplosionEventData(
        Vector2 position,
        Vector2 visualPosition,
        int damage,
        int originalDamage,
        Faction explosionFaction,
        Faction attackFaction,
        ExplosionEffectSO effectData,
        List<Entity> affectedEntities,
        List<Entity> damagedEntities,
        ExplosionEffect explosionComponent,
        Entity sourceEntity = null,
        DamageCalculator.AttributeOverride attributeOverride = null)
    {
        Position = position;
        VisualPosition = visualPosition;
        // ExplosionEffect passes its last TakeDamage result's RawDamage as damage and its
        // configured explosion damage as originalDamage.
        Damage = damage;
        OriginalDamage = originalDamage;
        ExplosionFaction = explosionFaction;
        AttackFaction = attackFaction;
        EffectData = effectData;
        // With no effect data the radius reads 0 and the type falls back to Physical.
        CollisionRadius = effectData != null ? effectData.collisionRadius : 0f;
        DamageType = effectData != null ? effectData.damageType : DamageType.Physical;
        // Null lists become empty ones, so the count and Contains helpers always have a list.
        AffectedEntities = affectedEntities ?? new List<Entity>();
        DamagedEntities = damagedEntities ?? new List<Entity>();
        ExplosionComponent = explosionComponent;
        // Unity's scaled game time at the moment the event object was built.
        TriggerTime = Time.time;
        SourceEntity = sourceEntity;
        AttributeOverride = attributeOverride;
    }

    /// <summary>
    /// 获取受伤实体数量
    /// </summary>
    public int GetDamagedCount()
    {
        return DamagedEntities.Count;
    }

    /// <summary>
    /// 获取受影响实体数量
    /// </summary>
    public int GetAffectedCount()
    {
        return AffectedEntities.Count;
    }

    /// <summary>
    /// 检查指定实体是否被击中
    /// </summary>
    public bool HasHit(Entity entity)
    {
        // Affected includes in-range entities of the same faction that took no damage, so HasHit
        // can be true while WasDamaged is false.
        return AffectedEntities.Contains(entity);
    }

    /// <summary>
    /// 检查指定实体是否受到伤害
    /// </summary>
    public bool WasDamaged(Entity entity)
    {
        return DamagedEntities.Contains(entity);
    }

    /// <summary>
    /// 获取总伤害量（伤害 * 受伤实体数量）
    /// </summary>
    public int GetTotalDamageDealt()
    {
        // Multiplies the single Damage value by the count, for example 30 with 3 damaged entities
        // gives 90, as if every target took the same amount.
        return Damage * DamagedEntities.Count;
    }

    /// <summary>
    /// 创建一个简化版本的副本（不包含实体列表）
    /// </summary>
    public ExplosionEventDataSimplified ToSimplified()
    {
        // Keeps only position, damage, faction and the two counts; entity lists, visual position
        // and effect data are left out.
        return new ExplosionEventDataSimplified
        {
            Position = Position,
            Damage = Damage,
            ExplosionFaction = ExplosionFaction,
            DamagedCount = GetDamagedCount(),
            AffectedCount = GetAffectedCount()
        };
    }
}
