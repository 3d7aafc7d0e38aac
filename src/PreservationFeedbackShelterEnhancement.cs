/*
 * At each wave start, rolls separately for every active plant-faction plant and gives each winner
 * a shield sized from its own total health. Probability and size are percent values copied from
 * the template.
 */
using UnityEngine;

/// <summary>
/// 星间构筑•回馈庇护 - 修饰实例
/// 法则效果：波次开始时概率给予我方植物护盾
/// </summary>
[System.Serializable]
public class PreservationFeedbackShelterEnhancement : Enhancement
{
    private float triggerProbability;
    private float shieldPercentOfMaxHP;
    private ShieldType shieldType;

    public PreservationFeedbackShelterEnhancement(EnhancementSO template) : base(template)
    {
        PreservationFeedbackShelterEnhancementSO so = template as PreservationFeedbackShelterEnhancementSO;
        triggerProbability = so.triggerProbability;
        shieldPercentOfMaxHP = so.shieldPercentOfMaxHP;
        shieldType = so.shieldType;
    }

    public override void Activate()
    {
        BattleEventHandler.OnWaveStart += OnWaveStart;
        Debug.Log($"[星间构筑•回馈庇护] 激活 - 波次开始时{triggerProbability}%概率获得{shieldPercentOfMaxHP}%生命上限的护盾");
    }

    public override void Deactivate()
    {
        BattleEventHandler.OnWaveStart -= OnWaveStart;
        Debug.Log($"[星间构筑•回馈庇护] 停用");
    }

    private void OnWaveStart()
    {
        // 对所有我方植物判定是否获得护盾
        foreach (Plant plant in Singleton<PlantingManager>.Instance.ActivePlants)
        {
            if (plant == null) continue;
            // Each plant that passes this filter gets its own roll: Random.value × 100 is compared
            // with <=, so 75 passes for rolls from 0 to 75, and 100 always passes.
            if (plant.CurrentFaction != Faction.Plant) continue;
            
            // 概率判定
            if (UnityEngine.Random.value * 100f <= triggerProbability)
            {
                // 计算护盾值：生命值上限的百分比
                int shieldAmount = Mathf.RoundToInt(plant.attributes.totalHealth * (shieldPercentOfMaxHP / 100f));
                // Example: total health 300 at 20% gives 60; results that round to 0 grant
                // nothing.
                if (shieldAmount > 0)
                {
                    plant.AddShield(shieldType, shieldAmount);
                    Debug.Log($"[星间构筑•回馈庇护] {plant.ChineseName} 获得{shieldAmount}护盾");
                }
            }
        }
    }
}
