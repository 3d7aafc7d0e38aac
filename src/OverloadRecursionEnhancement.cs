/*
 * Gives Plant units a chance to receive a new shield whenever one of their shields breaks. While
 * active, the runtime instance handles OnShieldBrokenEvent. On a successful roll it adds a shield
 * sized as a percentage of the plant's total health.
 */
using UnityEngine;
using System;

/// <summary>
/// 超载性递增数据 (T2增强)
/// </summary>
[CreateAssetMenu(fileName = "OverloadRecursionEnhancementSO", menuName = "增强效果/毁灭/超载性递增")]
public class OverloadRecursionEnhancementSO : EnhancementSO
{
    [Header("超载性递增配置")]
    [Tooltip("触发概率（百分比）")]
    public float triggerChance = 15f;

    [Tooltip("新护盾值为生命值的百分比")]
    public float shieldPercentage = 5f;

    [Tooltip("护盾类型")]
    public ShieldType shieldType = ShieldType.Destruction;

    public override Enhancement CreateInstance()
    {
        return new OverloadRecursionEnhancement(this);
    }
}

/// <summary>
/// 超载性递增运行时实现
/// 注：此增强为触发式，护盾击破检测由 Plant 类负责，此处只处理二次护盾逻辑
/// </summary>
[System.Serializable]
public class OverloadRecursionEnhancement : Enhancement
{
    private float triggerChance;
    private float shieldPercentage;
    private ShieldType shieldType;

    public OverloadRecursionEnhancement(EnhancementSO template) : base(template)
    {
        OverloadRecursionEnhancementSO so = template as OverloadRecursionEnhancementSO;
        triggerChance = so.triggerChance;
        shieldPercentage = so.shieldPercentage;
        shieldType = so.shieldType;
    }

    public override void Activate()
    {
        // 监听护盾破碎事件，实现二次护盾逻辑
        EventHandler.OnShieldBrokenEvent += OnShieldBroken;
        Debug.Log($"[超载性递增] 激活 - 护盾破碎时{triggerChance}%概率再次附加{shieldPercentage}%生命值的护盾");
    }

    public override void Deactivate()
    {
        EventHandler.OnShieldBrokenEvent -= OnShieldBroken;
        Debug.Log($"[超载性递增] 停用");
    }

    private void OnShieldBroken(Entity entity, Shield shield)
    {
        if (entity == null || entity.CurrentFaction != Faction.Plant)
            return;

        // Besides being in the Plant faction, the entity must be a Plant instance.
        Plant plant = entity as Plant;
        if (plant == null)
            return;
        
        // Random.value lies in [0, 1], so the default 15 becomes a 0.15 threshold, about a 15%
        // chance per broken shield.
        if (UnityEngine.Random.value < triggerChance / 100f)
        {
            // For example, 2000 total health × 5 / 100 gives a 100 shield; a value that rounds to
            // 0 adds nothing.
            int newShieldValue = Mathf.RoundToInt(plant.attributes.totalHealth * shieldPercentage / 100f);
            if (newShieldValue > 0)
            {
                plant.AddShield(shieldType, newShieldValue);
                Debug.Log($"[超载性递增] 触发！{plant.ChineseName} 获得{newShieldValue}新护盾");
            }
        }
    }
}
