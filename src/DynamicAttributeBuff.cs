/*
 * Keeps one permanent buff on the owning Entity whose only modifier is a percentage bonus to
 * targetAttribute. The bonus grows as watchedAttribute's total falls below its base value. Start
 * applies the empty buff, computes the first bonus and subscribes to AttributesRecalculatedEvent.
 * Every recalculation for this owner rebuilds the modifier and marks the attributes dirty.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 动态属性Buff系统
/// 当指定属性值发生变化时，自动调整另一个属性的加成
/// </summary>
public class DynamicAttributeBuff : MonoBehaviour
{
    /// <summary>监听的属性类型</summary>
    public AttributeType watchedAttribute;
    
    /// <summary>被加成的属性类型</summary>
    public AttributeType targetAttribute;
    
    /// <summary>变化阈值（每减少X点触发一次变化）</summary>
    public float decreaseThreshold = 10f;
    
    /// <summary>每个阈值时的加成百分比</summary>
    public float increasePerThreshold = 25f; // 25%
    
    /// <summary>最大加成百分比</summary>
    public float maxIncreasePercent = 100f; // 100%
    
    private Entity owner;
    private Buff dynamicBuff;
    private string buffName;
    private float lastWatchedValue;
    
    private void Start()
    {
        // Without an Entity the component does nothing: no buff is created and no event is
        // subscribed.
        owner = GetComponent<Entity>();
        if (owner == null)
        {
            return;
        }
        
        // 初始化属性名称
        buffName = $"动态{targetAttribute}增益";
        
        // 创建动态Buff
        CreateDynamicBuff();
        
        // 注册属性变化事件
        EventHandler.AttributesRecalculatedEvent += OnAttributesChanged;
    }
    
    private void OnDestroy()
    {
        EventHandler.AttributesRecalculatedEvent -= OnAttributesChanged;
    }
    
    /// <summary>
    /// 创建动态Buff
    /// </summary>
    private void CreateDynamicBuff()
    {
        // 创建一个静态Buff（永久存在直到被移除）
        dynamicBuff = new Buff
        {
            buffName = buffName,
            duration = -1f, // 永久Buff
            isStatic = true,
            maxStacks = 1,
            stackType = BuffStackType.Independent,
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>()
        };
        
        // 应用Buff到实体
        owner.ApplyBuff(dynamicBuff);
        
        // 初始计算加成
        UpdateDynamicBuff();
    }
    
    /// <summary>
    /// 属性变化回调
    /// </summary>
    private void OnAttributesChanged(Entity entity)
    {
        // Recalculation events for other entities are ignored.
        if (entity != owner) return;
        
        UpdateDynamicBuff();
    }
    
    /// <summary>
    /// 更新动态Buff的加成
    /// </summary>
    private void UpdateDynamicBuff()
    {
        // 获取当前监听属性的值
        float currentWatchedValue = GetAttributeValue(watchedAttribute);
        
        // 获取基础属性值来计算差值
        float baseWatchedValue = GetBaseAttributeValue(watchedAttribute);
        // The decrease is base minus current, clamped at 0 so values above base give no bonus.
        // Example: base 100, current 65, threshold 10 and 25 per step gives 35 / 10, which floors
        // to 3 steps, or 75%. A drop of 50 would give 125% and is capped at the 100% maximum.
        float decrease = baseWatchedValue - currentWatchedValue;
        
        // 确保减少量为正数
        if (decrease < 0)
        {
            decrease = 0;
        }
        
        // 计算加成次数
        float increaseCount = Mathf.FloorToInt(decrease / decreaseThreshold);
        
        // 计算加成百分比
        float increasePercent = increaseCount * increasePerThreshold;
        
        // 应用上限
        increasePercent = Mathf.Min(increasePercent, maxIncreasePercent);
        
        // 清除旧的修改器
        dynamicBuff.modifiers.Clear();
        
        // 添加新的修改器（如果加成大于0）
        if (increasePercent > 0)
        {
            // The list is cleared and refilled on every update, so the buff holds at most one
            // modifier, and none when the bonus is 0.
            dynamicBuff.modifiers.Add(new AttributeModifier(
                targetAttribute, 
                ModifierType.PercentAdd, 
                increasePercent,
                -1f // 永久修改器
            ));
        }
        
        // 标记属性需要重新计算
        owner.attributes.MarkDirty();
    }
    
    /// <summary>
    /// 获取属性当前值
    /// </summary>
    private float GetAttributeValue(AttributeType type)
    {
        // Attribute types other than the four listed return 0 from both lookups, which gives a
        // decrease of 0 and no bonus.
        switch (type)
        {
            case AttributeType.Health: return owner.attributes.totalHealth;
            case AttributeType.Attack: return owner.attributes.totalAttack;
            case AttributeType.Defense: return owner.attributes.totalDefense;
            case AttributeType.Speed: return owner.attributes.totalSpeed;
            default: return 0f;
        }
    }
    
    /// <summary>
    /// 获取属性基础值
    /// </summary>
    private float GetBaseAttributeValue(AttributeType type)
    {
        switch (type)
        {
            case AttributeType.Health: return owner.attributes.baseHealth;
            case AttributeType.Attack: return owner.attributes.baseAttack;
            case AttributeType.Defense: return owner.attributes.baseDefense;
            case AttributeType.Speed: return owner.attributes.baseSpeed;
            default: return 0f;
        }
    }
}
