/*
 * Gives Plant units a shield proportional to the damage they receive while the enhancement is
 * active. The asset holds the percentage and shield type; the runtime instance reads them at
 * construction and listens to DamageReceivedEvent only between Activate and Deactivate.
 */
using UnityEngine;

/// <summary>
/// 殒灭归流数据 (T2增强)
/// </summary>
[CreateAssetMenu(fileName = "DestructionRefluxEnhancementSO", menuName = "增强效果/毁灭/殒灭归流")]
public class DestructionRefluxEnhancementSO : EnhancementSO
{
    [Header("殒灭归流配置")]
    [Tooltip("护盾值为伤害的百分比")]
    public float shieldPercentage = 12f;
    
    [Tooltip("护盾类型")]
    public ShieldType shieldType = ShieldType.Destruction;
    
    public override Enhancement CreateInstance()
    {
        return new DestructionRefluxEnhancement(this);
    }
}

/// <summary>
/// 殒灭归流运行时实现
/// </summary>
[System.Serializable]
public class DestructionRefluxEnhancement : Enhancement
{
    private float shieldPercentage;
    private ShieldType shieldType;
    
    public DestructionRefluxEnhancement(EnhancementSO template) : base(template)
    {
        // The template must be a DestructionRefluxEnhancementSO; its values are read once, here.
        DestructionRefluxEnhancementSO so = template as DestructionRefluxEnhancementSO;
        shieldPercentage = so.shieldPercentage;
        shieldType = so.shieldType;
    }
    
    public override void Activate()
    {
        // 监听伤害事件
        EventHandler.DamageReceivedEvent += OnDamageDealt;
        Debug.Log($"[殒灭归流] 激活 - 受击获得{shieldPercentage}%伤害的护盾");
    }
    
    public override void Deactivate()
    {
        EventHandler.DamageReceivedEvent -= OnDamageDealt;
        Debug.Log($"[殒灭归流] 停用");
    }
    
    private void OnDamageDealt(Entity attacker, Entity defender, float damage)
    {
        // Only Plant-faction defenders that are also Plant instances get a shield.
        if (defender == null || defender.CurrentFaction != Faction.Plant)
            return;
        
        if (!(defender is Plant plant))
            return;
        
        // 计算护盾值
        int shieldValue = Mathf.RoundToInt(damage * shieldPercentage / 100f);
        
        // The shield is damage × percentage / 100, rounded. For example, 250 damage at 12% gives
        // 30, while a 4-damage hit gives 0.48, which rounds to 0 and adds nothing.
        if (shieldValue > 0)
        {
            defender.AddShield(shieldType, shieldValue);
            Debug.Log($"[殒灭归流] {defender.name} 受到{damage}伤害，获得{shieldValue}护盾");
        }
    }
}
