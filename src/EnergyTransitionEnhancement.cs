/*
 * Raises Ash damage by a fixed percentage while active. It registers a multiplier with
 * AttributeManager under this instance's uniqueId and removes it under the same id on
 * deactivation.
 */
using UnityEngine;

/// <summary>
/// 能阶跃迁数据 (T2增强)
/// </summary>
[CreateAssetMenu(fileName = "EnergyTransitionEnhancementSO", menuName = "增强效果/毁灭/能阶跃迁")]
public class EnergyTransitionEnhancementSO : EnhancementSO
{
    [Header("能阶跃迁配置")]
    [Tooltip("爆炸伤害提高百分比")]
    public float damageIncrease = 25f;
    
    public override Enhancement CreateInstance()
    {
        return new EnergyTransitionEnhancement(this);
    }
}

/// <summary>
/// 能阶跃迁运行时实现
/// </summary>
[System.Serializable]
public class EnergyTransitionEnhancement : Enhancement
{
    private float damageIncrease;
    private string modifierId;
    
    public EnergyTransitionEnhancement(EnhancementSO template) : base(template)
    {
        EnergyTransitionEnhancementSO so = template as EnergyTransitionEnhancementSO;
        damageIncrease = so.damageIncrease;
        // Keying by uniqueId lets Deactivate remove exactly this instance's multiplier.
        modifierId = this.uniqueId;
    }
    
    /// <summary>
    /// The default 25 becomes a factor of 25 / 100 + 1 = 1.25. Without an AttributeManager nothing
    /// is added and only the log runs.
    /// </summary>
    public override void Activate()
    {
        // 持续性增强：增加爆炸伤害
        if (AttributeManager.Instance != null)
        {
            // 使用AttributeManager系统添加爆炸伤害增益
            AttributeManager.Instance.AddFloatMultiplier("AshDamageMultiplier", damageIncrease / 100f + 1f, modifierId);
        }
        
        Debug.Log($"[能阶跃迁] 激活 - 爆炸伤害+{damageIncrease}%");
    }
    
    public override void Deactivate()
    {
        if (AttributeManager.Instance != null)
        {
            AttributeManager.Instance.RemoveFloatMultiplier("AshDamageMultiplier", modifierId);
        }
        
        Debug.Log($"[能阶跃迁] 停用");
    }
}
