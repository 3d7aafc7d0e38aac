/*
 * While active, reacts to each entity finishing initialization. If the entity is a plant-faction
 * Plant, it gets a new static buff adding attackIncrease percent to attack. Each plant receives
 * its own Buff object with one stack, so no buff state is shared between plants. Deactivate only
 * unsubscribes, so buffs already applied stay in place.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 寂灭性升华增强（毁灭路径）
/// 植物初始化完成时攻击力提升
/// </summary>
[CreateAssetMenu(fileName = "SilentAscensionEnhancementSO", menuName = "增强效果/毁灭/寂灭性升华")]
public class SilentAscensionEnhancementSO : EnhancementSO
{
    [Header("寂灭性升华配置")]
    [Tooltip("攻击力提升百分比")]
    public float attackIncrease = 25f;

    public override Enhancement CreateInstance()
    {
        return new SilentAscensionEnhancement(this);
    }
}

[System.Serializable]
public class SilentAscensionEnhancement : Enhancement
{
    private float attackIncrease;
    private string modifierId;

    public SilentAscensionEnhancement(EnhancementSO template) : base(template)
    {
        var so = template as SilentAscensionEnhancementSO;
        attackIncrease = so.attackIncrease;
        modifierId = uniqueId;
    }

    public override void Activate()
    {
        EventHandler.EntityFullyInitializedEvent += OnEntityInitialized;
        Debug.Log($"[寂灭性升华] 激活 - 基础攻击力+{attackIncrease}%");
    }

    public override void Deactivate()
    {
        EventHandler.EntityFullyInitializedEvent -= OnEntityInitialized;
        Debug.Log($"[寂灭性升华] 停用");
    }

    private void OnEntityInitialized(Entity entity)
    {
        // Both checks are needed: a plant-faction entity that is not a Plant is skipped by the
        // cast below.
        if (entity == null || entity.CurrentFaction != Faction.Plant)
            return;

        Plant plant = entity as Plant;
        if (plant == null)
            return;

        // Built per event rather than cached, with Independent stacking and a single-stack limit;
        // the modifier adds attackIncrease as a percentage to Attack.
        Buff attackBuff = new Buff
        {
            buffName = "寂灭性升华",
            description = $"攻击力提高{attackIncrease}%",
            duration = 0f,
            remainingDuration = 0f,
            isStatic = true,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.Independent,
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.Attack, ModifierType.PercentAdd, attackIncrease, -1f)
            }
        };

        // Applies the buff at initialization time, so plants created later in a battle are covered
        // as well, as long as the instance is still active.
        plant.ApplyBuff(attackBuff);
    }
}
