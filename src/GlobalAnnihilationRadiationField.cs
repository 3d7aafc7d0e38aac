/*
 * While active, switches the destruction manager to its enhanced explosion and grenade variants
 * and adds a flat damage bonus to the explosion and grenade damage multiplier attributes.
 * Deactivate undoes both: it clears the manager's enhanced flags and removes the two modifiers
 * under the same ids. ThrowGrenade divides the grenade attribute by 100 to scale grenade damage.
 */
using UnityEngine;

/// <summary>
/// 全域湮灭辐射场 (T2增强)
/// </summary>
[CreateAssetMenu(fileName = "GlobalAnnihilationRadiationFieldSO", menuName = "增强效果/毁灭/全域湮灭辐射场")]
public class GlobalAnnihilationRadiationFieldSO : EnhancementSO
{
    [Header("全域湮灭辐射场配置")]
    [Range(0f, 100f)]
    public float damageBonus = 0f;  // 伤害加成百分比
    
    public override Enhancement CreateInstance()
    {
        return new GlobalAnnihilationRadiationField(this);
    }
}

/// <summary>
/// 全域湮灭辐射场运行时实现
/// </summary>
[System.Serializable]
public class GlobalAnnihilationRadiationField : Enhancement
{
    private float damageBonus;  // 伤害加成百分比
    /// <summary>
    /// The ids are fixed strings, so each removal targets the modifier Activate added, and every
    /// instance of this class uses the same two ids.
    /// </summary>
    private string explosionModifierId = "GlobalAnnihilationRadiationField_Explosion";
    private string grenadeModifierId = "GlobalAnnihilationRadiationField_Grenade";
    
    public GlobalAnnihilationRadiationField(EnhancementSO template) : base(template)
    {
        GlobalAnnihilationRadiationFieldSO so = template as GlobalAnnihilationRadiationFieldSO;
        damageBonus = so.damageBonus;
    }
    
    public override void Activate()
    {
        // 强化爆破效果
        DestructionPathManager destructionManager = Singleton<DestructionPathManager>.Instance;
        // If the manager does not exist at activation, no enhanced flag is set, though the
        // attribute bonus below is still added.
        if (destructionManager != null)
        {
            destructionManager.EnhanceExplosionEffect();
            destructionManager.EnhanceGrenadeEffect();
            Debug.Log("[全域湮灭辐射场] 强化爆破和掷弹效果");
        }
        
        // 添加伤害加成增益到AttributeManager系统
        if (AttributeManager.Instance != null)
        {
            // AddFloatModifier adds damageBonus to each attribute; with the default of 0 the added
            // amount is 0.
            AttributeManager.Instance.AddFloatModifier("ExplosionEffectDamageMultiplier", damageBonus, explosionModifierId);
            AttributeManager.Instance.AddFloatModifier("GrenadeEffectDamageMultiplier", damageBonus, grenadeModifierId);
        }
        
        Debug.Log($"[全域湮灭辐射场] 激活，爆破和掷弹伤害提升{damageBonus}%");
    }
    
    public override void Deactivate()
    {
        // 停用强化效果
        DestructionPathManager destructionManager = Singleton<DestructionPathManager>.Instance;
        if (destructionManager != null)
        {
            // DisEnhance sets the flags back to false; the manager keeps no record of which source
            // enhanced them.
            destructionManager.DisEnhanceExplosionEffect();
            destructionManager.DisEnhanceGrenadeEffect();
            Debug.Log("[全域湮灭辐射场] 停用爆破和掷弹强化效果");
        }
        
        // 移除AttributeManager增益
        if (AttributeManager.Instance != null)
        {
            AttributeManager.Instance.RemoveFloatModifier("ExplosionEffectDamageMultiplier", explosionModifierId);
            AttributeManager.Instance.RemoveFloatModifier("GrenadeEffectDamageMultiplier", grenadeModifierId);
        }
        
        Debug.Log("[全域湮灭辐射场] 停用");
    }
}
