/*
 * On every shield gain by a plant, rolls against dispelProbability. On success it asks the plant
 * to dispel one random negative buff and logs whether anything was removed.
 */
using UnityEngine;

/// <summary>
/// 构筑·回转 - 植物获得护盾时，有一定概率解除该植物的 1 个负面效果
/// </summary>
[System.Serializable]
public class PreservationReversionEnhancement : Enhancement
{
    private float dispelProbability;
    
    public PreservationReversionEnhancement(EnhancementSO template) : base(template)
    {
        PreservationReversionEnhancementSO reversionTemplate = template as PreservationReversionEnhancementSO;
        // Stored as a percentage. Random.value lies in 0 to 1, so 20 passes rolls up to 0.2 (about
        // one gain in five), and 100 or more always passes.
        dispelProbability = reversionTemplate.dispelProbability;
    }
    
    public override void Activate()
    {
        // 监听护盾获得事件
        EventHandler.OnShieldGainedEvent += OnShieldGained;
        
        Debug.Log($"[构筑•回转] 激活 - 获得护盾时{dispelProbability}%概率解除1个负面效果");
    }
    
    public override void Deactivate()
    {
        EventHandler.OnShieldGainedEvent -= OnShieldGained;
        
        Debug.Log("[构筑•回转] 停用");
    }
    
    /// <summary>
    /// 护盾获得事件回调（获得实例时触发）
    /// </summary>
    /// <param name="entity">实体</param>
    /// <param name="shieldAmount">护盾量</param>
    private void OnShieldGained(Entity entity, Entity provider, int shieldAmount)
    {
        // 只处理植物
        Plant plant = entity as Plant;
        if (plant == null) return;
        
        // 按配置概率触发（基于百分比）
        if (UnityEngine.Random.value * 100f > dispelProbability) return;
        
        // 驱散负面 Buff（只处理负面效果）
        int dispelled = plant.DispelRandomNegativeBuffs(1, true);
        // DispelRandomNegativeBuffs returns how many buffs were removed; 0 means the roll passed
        // but nothing could be dispelled.
        if (dispelled > 0)
        {
            Debug.LogWarning($"[构筑•回转] 解除了 {dispelled} 个负面效果（概率 {dispelProbability}%）");
        }
        else
        {
            Debug.Log($"[构筑•回转] 尝试解除负面效果，但没有可驱散的负面效果（概率 {dispelProbability}%）");
        }
    }
}
