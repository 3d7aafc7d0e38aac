/*
 * Gives each plant two critical-hit buffs as it finishes initializing: a flat addition of
 * critRateBonus to CritRate and a flat addition of critDamageBonus to CritDamage. The handler is
 * attached to EntityFullyInitializedEvent only from Activate to Deactivate, so only plants that
 * finish initializing in that window are buffed. Entities already initialized before Activate are
 * not touched. Both bonuses are copied from the LaplacePrismEnhancementSO template once, at
 * construction.
 */
using UnityEngine;

/// <summary>
/// 拉普拉克棱镜效果实现
/// 开场使所有植物单位获得暴击率+X%和暴击伤害+Y%的增益（持续全灾厄）
/// </summary>
public class LaplacePrismEnhancement : CurioEnhancement
{
    private float critRateBonus;
    private float critDamageBonus;

    public LaplacePrismEnhancement(EnhancementSO template) : base(template)
    {
        // The template must be a LaplacePrismEnhancementSO. Otherwise the as-cast yields null and
        // reading its fields throws.
        var prismTemplate = template as LaplacePrismEnhancementSO;
        critRateBonus = prismTemplate.critRateBonus;
        critDamageBonus = prismTemplate.critDamageBonus;
    }

    public override void Activate()
    {
        EventHandler.EntityFullyInitializedEvent += OnEntityInitialized;
    }

    public override void Deactivate()
    {
        EventHandler.EntityFullyInitializedEvent -= OnEntityInitialized;
    }

    private void OnEntityInitialized(Entity entity)
    {
        // Once the owning curio reports its usage exhausted, new entities get nothing. When there
        // is no owner, the buffs are still applied.
        if (this.owner != null && this.owner.IsUsageExhausted) return;

        if (entity is Plant)
        {
            // 暴击率增益
            Buff critRateBuff = new Buff
            {
                buffName = "拉普拉克棱镜[1]",
                description = $"暴击率提高{critRateBonus}%",
                isStatic = true,
                duration = 0,
                remainingDuration = 0,
                currentStacks = 1,
                maxStacks = 1,
                stackType = BuffStackType.Independent,
                expireType = BuffExpireType.RemoveAll,
                modifiers = new System.Collections.Generic.List<AttributeModifier>
                {
                    new AttributeModifier(AttributeType.CritRate, ModifierType.FlatAdd, critRateBonus)
                }
            };

            // 暴击伤害增益
            Buff critDamageBuff = new Buff
            {
                buffName = "拉普拉克棱镜[2]",
                description = $"暴击伤害提高{critDamageBonus}%",
                isStatic = true,
                duration = 0,
                remainingDuration = 0,
                currentStacks = 1,
                maxStacks = 1,
                stackType = BuffStackType.Independent,
                expireType = BuffExpireType.RemoveAll,
                modifiers = new System.Collections.Generic.List<AttributeModifier>
                {
                    new AttributeModifier(AttributeType.CritDamage, ModifierType.FlatAdd, critDamageBonus)
                }
            };

            // Two separate single-stack buffs with distinct names are applied. Each has zero
            // duration and isStatic set, and neither merges with the other.
            entity.ApplyBuff(critRateBuff);
            entity.ApplyBuff(critDamageBuff);
        }
    }
}
