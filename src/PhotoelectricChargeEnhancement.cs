/*
 * Turns part of a Plant's shield overflow into healing while active, listening to
 * OnShieldOverflowEvent between Activate and Deactivate.
 */
using UnityEngine;
using System;

/// <summary>
/// 光馈性充能数据 (T2增强)
/// </summary>
[CreateAssetMenu(fileName = "PhotoelectricChargeEnhancementSO", menuName = "增强效果/毁灭/光馈性充能")]
public class PhotoelectricChargeEnhancementSO : EnhancementSO
{
    [Header("光馈性充能配置")]
    [Tooltip("溢出护盾转化为血量的比例")]
    public float conversionRate = 0.30f;

    public override Enhancement CreateInstance()
    {
        return new PhotoelectricChargeEnhancement(this);
    }
}

/// <summary>
/// 光馈性充能运行时实现
/// </summary>
[System.Serializable]
public class PhotoelectricChargeEnhancement : Enhancement
{
    private float conversionRate = 0.3f;

    public PhotoelectricChargeEnhancement(EnhancementSO template) : base(template)
    {
        // A template of another type keeps the default rate of 0.3.
        if (template is PhotoelectricChargeEnhancementSO so)
            conversionRate = so.conversionRate;
    }

    public override void Activate()
    {
        EventHandler.OnShieldOverflowEvent += HandleShieldOverflow;
    }

    public override void Deactivate()
    {
        EventHandler.OnShieldOverflowEvent -= HandleShieldOverflow;
    }

    private void HandleShieldOverflow(Entity entity, int overflowAmount)
    {
        if (entity == null || entity.CurrentFaction != Faction.Plant)
            return;

        // The heal is floored: an overflow of 7 × 0.3 = 2.1 heals 2, and an overflow of 3 gives
        // 0.9, which heals nothing.
        int healAmount = Mathf.FloorToInt(overflowAmount * conversionRate);
        if (healAmount > 0)
        {
            entity.Heal(healAmount);
            Debug.Log($"[光馈性充能] 检测到护盾溢出：{overflowAmount}，转化为治疗量：{healAmount}");
        }
    }
}
