/*
 * Grants a shield to a plant-faction killer whenever it kills an entity of another faction. The
 * shield size is a percentage of the killed entity's total health, rounded, and nothing is granted
 * when it rounds to zero.
 */
using UnityEngine;

/// <summary>
/// 构筑•补偿 - 修饰实例
/// 法则效果：击杀时我方植物获得护盾
/// </summary>
[System.Serializable]
public class PreservationCompensationEnhancement : Enhancement
{
    private float shieldPercentOfMaxHP;
    private ShieldType shieldType;

    public PreservationCompensationEnhancement(EnhancementSO template) : base(template)
    {
        PreservationCompensationEnhancementSO so = template as PreservationCompensationEnhancementSO;
        shieldPercentOfMaxHP = so.shieldPercentOfMaxHP;
        shieldType = so.shieldType;
    }

    public override void Activate()
    {
        // 监听实体死亡事件
        EventHandler.OnEntityKilledEvent += OnEntityKilled;
        Debug.Log($"[构筑•补偿] 激活 - 击杀敌人后获得{shieldPercentOfMaxHP}%最大生命值的护盾");
    }

    public override void Deactivate()
    {
        // 取消监听实体死亡事件
        EventHandler.OnEntityKilledEvent -= OnEntityKilled;
        Debug.Log($"[构筑•补偿] 停用");
    }

    /// <summary>
    /// The percentage applies to the killed entity's health, not to the killer's.
    /// </summary>
    private void OnEntityKilled(Entity killed, Entity killer, DamageResult damageInfo)
    {
        // 只处理植物击杀敌人的情况
        if (killer == null || killer.CurrentFaction != Faction.Plant) return;
        // 只处理敌人被击杀的情况
        if (killed.CurrentFaction == killer.CurrentFaction) return;
        
        // 计算护盾值：被击杀者最大生命值的百分比
        int shieldAmount = Mathf.RoundToInt(killed.attributes.totalHealth * (shieldPercentOfMaxHP / 100f));
        
        // Example: killed total health 400 at 5% gives RoundToInt(20) = 20; 9 health gives
        // RoundToInt(0.45) = 0, so no shield is added.
        if (shieldAmount > 0)
        {
            // 给击杀者添加护盾
            killer.AddShield(shieldType, shieldAmount);
            Debug.Log($"[构筑•补偿] {killer} 击杀{killed.name}，获得{shieldAmount}护盾");
        }
    }
}
