/*
 * On each explosion event, gives the Plant units the explosion affected an attack buff sized from
 * the explosion's damage. One Buff holding one AttributeModifier is built at construction and
 * reused. Each explosion rewrites the modifier's value, then applies that same Buff to each Plant
 * in AffectedEntities.
 */
using UnityEngine;

/// <summary>
/// 爆燃赋能数据 (T2增强)
/// </summary>
[CreateAssetMenu(fileName = "ExplosionEmpowerEnhancementSO", menuName = "增强效果/毁灭/爆燃赋能")]
public class ExplosionEmpowerEnhancementSO : EnhancementSO
{
    [Header("爆燃赋能配置")]
    public float attackIncreaseRatio = 0.05f;  // 每1%爆炸伤害增加5%攻击
    public float maxIncreasePercentage = 150f;  // 上限150%
    
    public override Enhancement CreateInstance()
    {
        return new ExplosionEmpowerEnhancement(this);
    }
}

/// <summary>
/// 爆燃赋能运行时实现
/// </summary>
[System.Serializable]
public class ExplosionEmpowerEnhancement : Enhancement
{
    private float attackIncreaseRatio;
    private float maxIncreasePercentage;
    
    // 增益配置（使用静态AttributeModifier覆盖目标值）
    private Buff cachedBuff;
    private AttributeModifier cachedModifier;
    
    public ExplosionEmpowerEnhancement(EnhancementSO template) : base(template)
    {
        ExplosionEmpowerEnhancementSO so = template as ExplosionEmpowerEnhancementSO;
        attackIncreaseRatio = so.attackIncreaseRatio;
        maxIncreasePercentage = so.maxIncreasePercentage;
        
        // 初始化增益配置
        cachedModifier = new AttributeModifier(
            AttributeType.Attack, 
            ModifierType.FlatAdd, 
            0f, 
            maxIncreasePercentage
        );
        
        // The buff is static and stacks additively up to 999 stacks; every application passes this
        // same Buff instance.
        cachedBuff = new Buff
        {
            buffName = "爆燃赋能",
            description = "爆炸赋能攻击力",
            isStatic = true,
            stackType = BuffStackType.AddStack,
            maxStacks = 999,
            modifiers = new System.Collections.Generic.List<AttributeModifier> { cachedModifier }
        };
    }
    
    public override void Activate()
    {
        EventHandler.OnExplosionEvent += OnExplosion;
        Debug.Log($"[爆燃赋能] 激活");
    }
    
    public override void Deactivate()
    {
        EventHandler.OnExplosionEvent -= OnExplosion;
        Debug.Log($"[爆燃赋能] 停用");
    }
    
    /// <summary>
    /// The bonus is damage × ratio / 100; for example, 1000 explosion damage × 0.05 / 100 = 0.5. It
    /// is written into the shared modifier before any entity receives the buff.
    /// </summary>
    private void OnExplosion(ExplosionEventData data)
    {
        // 计算攻击力增加值（使用实际爆炸伤害）
        float attackBonus = data.Damage * attackIncreaseRatio / 100f;
        
        // 更新攻击力增益数值
        cachedModifier.value = attackBonus;
        
        // 对所有存活的植物单位应用攻击力增益
        foreach (var entity in data.AffectedEntities)
        {
            // Null entries and non-Plant entities in the affected list are skipped.
            if (entity == null || entity.CurrentFaction != Faction.Plant)
                continue;
                
            // 应用静态增益（自动覆盖AttributeModifier.value）
            entity.ApplyBuff(cachedBuff);
        }
    }
}
