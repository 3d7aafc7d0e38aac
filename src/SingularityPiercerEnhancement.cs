/*
 * While active, gives each plant-faction Plant that finishes initialization a new static buff
 * raising health by hpIncrease percent. A fresh single-stack Buff is built for every plant, so
 * plants share no buff state. Deactivate only unsubscribes, so existing buffs are left on their
 * plants.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 奇点穿破增强（毁灭路径）
/// 植物初始化完成时生命值提升
/// </summary>
[CreateAssetMenu(fileName = "SingularityPiercerEnhancementSO", menuName = "增强效果/毁灭/奇点穿破")]
public class SingularityPiercerEnhancementSO : EnhancementSO
{
    [Header("奇点穿破配置")]
    [Tooltip("生命值提升百分比")]
    public float hpIncrease = 15f;

    public override Enhancement CreateInstance()
    {
        return new SingularityPiercerEnhancement(this);
    }
}

[System.Serializable]
public class SingularityPiercerEnhancement : Enhancement
{
    private float hpIncrease;
    private string modifierId;

    public SingularityPiercerEnhancement(EnhancementSO template) : base(template)
    {
        var so = template as SingularityPiercerEnhancementSO;
        hpIncrease = so.hpIncrease;
        modifierId = uniqueId;
    }

    public override void Activate()
    {
        EventHandler.EntityFullyInitializedEvent += OnEntityInitialized;
        Debug.Log($"[奇点穿破] 激活 - 最大生命值+{hpIncrease}%");
    }

    public override void Deactivate()
    {
        EventHandler.EntityFullyInitializedEvent -= OnEntityInitialized;
        Debug.Log($"[奇点穿破] 停用");
    }

    private void OnEntityInitialized(Entity entity)
    {
        // Null and non-plant-faction entities are dropped before the cast.
        if (entity == null || entity.CurrentFaction != Faction.Plant)
            return;

        Plant plant = entity as Plant;
        // A plant-faction entity that is not a Plant ends up here as null and is skipped.
        if (plant == null)
            return;

        // The modifier adds hpIncrease as a percentage to the Health attribute, Independent
        // stacking, one stack; the default 15 raises health by 15%.
        Buff healthBuff = new Buff
        {
            buffName = "奇点穿破",
            description = $"最大生命值提高{hpIncrease}%",
            duration = 0f,
            remainingDuration = 0f,
            isStatic = true,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.Independent,
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.Health, ModifierType.PercentAdd, hpIncrease, -1f)
            }
        };

        // Runs once per initialized plant, so each plant gets one buff per initialization event.
        plant.ApplyBuff(healthBuff);
    }
}
