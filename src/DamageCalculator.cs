/*
 * Computes the damage of one hit as a product of separate multiplier zones, then packs, logs and
 * broadcasts the result. Calculate resolves the attack value in a fixed order: the attacker's
 * totalAttack, then DamageInfo.InputAttack, then AttributeOverride.attackOverride, then
 * attackMultiplier. It multiplies that value by a level-versus-defense zone, a random crit zone,
 * an element zone read from the AttributeManager singleton, an extra override multiplier, and the
 * defender's reduction and vulnerability zones. AttributeModifier is a stack-scaled bonus that can
 * be capped by a percentage limit, and DamageBreakdown is a printable set of zone values.
 */
using System;
using UnityEngine;

[System.Serializable]
public class AttributeModifier
{
    public AttributeType attributeType;   // 属性类型
    public ModifierType modifierType;     // 修改类型（固定值/百分比/加算）
    public float value;                   // 修改值
    /// <summary>
    /// Any value that is not above 0, not only -1, leaves CalculateValue uncapped.
    /// </summary>
    public float percentLimit = -1f;      // 百分比上限（-1表示无上限）

    public AttributeModifier(AttributeType attrType, ModifierType modType, float val, float limit = -1f)
    {
        attributeType = attrType;
        modifierType = modType;
        value = val;
        percentLimit = limit;
    }

    /// <summary>
    /// 计算实际应用值（考虑上限）
    /// </summary>
    public float CalculateValue(float baseValue, int stackCount)
    {
        // The bonus grows linearly with stacks and is then capped at percentLimit percent of
        // baseValue. For example, value 10 with 3 stacks gives 30; with baseValue 200 and
        // percentLimit 10 the cap is 20, so 20 is returned. A stackCount of 0 yields 0.
        float calculatedValue = value * stackCount;

        // 如果有百分比上限，应用上限
        if (percentLimit > 0)
        {
            float maxValue = baseValue * (percentLimit / 100f);
            calculatedValue = Mathf.Min(calculatedValue, maxValue);
        }

        return calculatedValue;
    }
}

[System.Serializable]
public class DamageBreakdown
{
    public float attackZone;           // 攻击区
    public float defenseZone;          // 防御区
    public float critZone;             // 暴击区
    public float damageIncreaseZone;   // 增幅伤害区
    public float vulnerabilityZone;   // 易伤区
    public float damageReductionZone;  // 减伤区
    public float finalDamage;          // 总伤

    public override string ToString()
    {
        // Writes one line per zone with two decimals, in field order, with the final damage last.
        return $"攻击区: {attackZone:F2}\n" +
               $"防御区: {defenseZone:F2}\n" +
               $"暴击区: {critZone:F2}\n" +
               $"增伤区: {damageIncreaseZone:F2}\n" +
               $"易伤区: {vulnerabilityZone:F2}\n" +
               $"减伤区: {damageReductionZone:F2}\n" +
               $"最终伤害: {finalDamage:F2}";
    }
}

public class DamageCalculator
{
    /// <summary>
    /// Per-hit adjustments carried in DamageInfo.attributeOverride. A null instance means no
    /// adjustments at all. Most null members fall back to the attacker's or defender's own values,
    /// while a null additionalMultiplier means a factor of 1.
    /// </summary>
    public class AttributeOverride
    {
        // 攻击者属性覆盖
        public int? attackOverride;          // 覆写攻击力（null表示不覆写）
        // 使用 float? 攻击数值乘数，用于属性修改器（null 表示不修改攻击数值）
        // 注意：DamageInfo.InputAttack 是 float?，此字段在其之后作用于攻击力
        public float? attackMultiplier;      // 攻击数值乘数（null表示不修改攻击数值，如1.3表示攻击额外提升30%）
        public float? critRateOverride;      // 覆写暴击率（null表示不覆写）
        public float? critDamageOverride;    // 覆写暴击伤害（null表示不覆写）
        public DamageType? damageTypeOverride; // 覆写伤害类型
        public float? additionalMultiplier;  // 附加伤害乘算（如技能特殊加成）
        public Faction? attackerFactionOverride;  // 覆写攻击者阵营（null表示使用攻击者自身）
        public int? attackerLevelOverride;   // 覆写攻击者等级（null表示使用攻击者自身）

        // 防御者属性覆盖
        public float? damageReductionOverride; // 覆写减伤值（null表示不覆写）
        public float? vulnerabilityOverride;  // 覆写易伤值（null表示不覆写）
        /// <summary>
        /// When set, Calculate forces the attack zone, reduction and vulnerability multipliers to
        /// 1, so defense, damage reduction and vulnerability, including their overrides, have no
        /// effect. The crit, element and additional multipliers still apply.
        /// </summary>
        public bool isTrueDamage = false;   // 是否为真实伤害（无视防御/减伤）
    }

    /// <summary>
    /// defender is dereferenced on the first line, so it must be non-null. info.Source may be null,
    /// which is treated as environmental damage.
    /// </summary>
    public static DamageResult Calculate(DamageInfo info, Entity defender)
    {
        EntityAttributes defenderAttrs = defender.attributes;
        Entity attacker = info.Source;
        AttributeOverride overrideAttrs = info.attributeOverride;

        // 默认攻击者属性（使用攻击者自身属性）
        float atkFromAttacker = 0f;
        int attackerLevel = 1;
        // With no attacker the faction stays Plant, so sourceless Fire, Ash or Elation hits still
        // get the plant element bonuses unless attackerFactionOverride is set.
        Faction attackerFaction = Faction.Plant; // 默认植物，也可根据Source类型推断
        if (attacker != null)
        {
            atkFromAttacker = attacker.attributes.totalAttack;
            attackerLevel = attacker.attributes.totalLevel;
            attackerFaction = attacker.CurrentFaction;
        }

        // 优先使用 DamageInfo 中直接指定的攻击力
        if (info.InputAttack.HasValue)
        {
            // A supplied attack replaces the attacker's totalAttack, but attackOverride below can
            // replace it again, and the multiplier is applied last. For example, InputAttack 80,
            // attackOverride 100 and attackMultiplier 1.3 give 130.
            atkFromAttacker = info.InputAttack.Value;
        }

        // === 攻击者属性覆盖 ===
        if (overrideAttrs != null && overrideAttrs.attackOverride.HasValue)
            atkFromAttacker = overrideAttrs.attackOverride.Value; // 覆盖会覆写任何情况下的攻击力
        //在攻击力覆写后应用攻击力修改系数，最后参与具体计算
        if (overrideAttrs != null && overrideAttrs.attackMultiplier.HasValue)
            atkFromAttacker *= overrideAttrs.attackMultiplier.Value;

        // 最终攻击力（乘完后变成浮点数）
        float attackerAttack = atkFromAttacker;

        // === 攻击区 ===
        float attackZone;
        bool isTrueDamage = overrideAttrs != null && overrideAttrs.isTrueDamage;
        if (isTrueDamage)
        {
            attackZone = 1f;
        }
        else if (attacker != null)
        {
            // Attacker level softens the defender's defense. Level 5 against totalDefense 50 gives
            // 250 / 300 ≈ 0.83, and higher levels push the ratio toward 1. With no attacker there
            // is no level, so defense is ignored and the zone is 1.
            attackZone = (200f + 10 * attackerLevel) /
                         (200f + 10 * attackerLevel + defenderAttrs.totalDefense);
        }
        else
        {
            attackZone = 1f;
        }

        // === 暴击区 ===
        float critRate = 0f;
        float critMultiplier = 1f;
        if (attacker != null)
        {
            // Stats are stored as percentages: totalCritRate 25 becomes a 0.25 chance, and
            // totalCritDamage 50 becomes a 1.5 crit multiplier.
            critRate = attacker.attributes.totalCritRate / 100f;
            critMultiplier = 1f + attacker.attributes.totalCritDamage / 100f;
        }

        if (overrideAttrs != null)
        {
            if (overrideAttrs.critRateOverride.HasValue)
                critRate = overrideAttrs.critRateOverride.Value / 100f;
            if (overrideAttrs.critDamageOverride.HasValue)
                critMultiplier = 1f + overrideAttrs.critDamageOverride.Value / 100f;
        }

        // Clamping keeps out-of-range rates usable as a probability. Because the comparison is
        // strict, a rate of 0 never crits. The roll uses Unity's global random state, so repeated
        // calls with the same input can differ.
        critRate = Mathf.Clamp01(critRate);
        bool isCrit = UnityEngine.Random.value < critRate;
        float critZone = isCrit ? critMultiplier : 1f;

        // === 伤害类型与元素增幅区 ===
        DamageType dmgType = overrideAttrs?.damageTypeOverride ?? info.Type;

        // Fire adds its attribute on top of a 1.2 base. Ash and Elation replace the multiplier
        // with their attribute value. Each bonus applies only when the effective faction (the
        // override first, otherwise the attacker's) is Plant. Other types stay at 1.
        float damageMultiplier = 1f;

        switch (dmgType)
        {
            case DamageType.None:
                damageMultiplier = 1f;
                break;

            case DamageType.Fire:
                {
                    damageMultiplier = 1.2f; // 火元素基础1.2倍
                    if (Singleton<AttributeManager>.Instance != null)
                    {
                        Faction actualFaction = overrideAttrs?.attackerFactionOverride ?? attackerFaction;
                        if (actualFaction == Faction.Plant)
                        {
                            float fireMultiplier = Singleton<AttributeManager>.Instance.GetFloatAttribute("FireDamageMultiplier");
                            // FireDamageMultiplier is a percentage bonus: 30 turns 1.2 into 1.5.
                            // Without an AttributeManager instance, Fire stays at 1.2.
                            damageMultiplier += fireMultiplier / 100f;
                        }
                    }
                    break;
                }

            case DamageType.Ash:
                {
                    float ashMultiplier = 1f;
                    if (Singleton<AttributeManager>.Instance != null)
                    {
                        Faction actualFaction = overrideAttrs?.attackerFactionOverride ?? attackerFaction;
                        if (actualFaction == Faction.Plant)
                        {
                            ashMultiplier = Singleton<AttributeManager>.Instance.GetFloatAttribute("AshDamageMultiplier");
                            // Here the attribute is the whole multiplier, not a bonus: 150 gives
                            // 1.5 and 0 gives no damage. Without an AttributeManager instance the
                            // multiplier stays at its initial 1.
                            damageMultiplier = ashMultiplier / 100f;
                        }
                        else
                        {
                            damageMultiplier = 1f;
                        }
                    }
                    break;
                }

            case DamageType.Elation:
                {
                    float elationMultiplier = 1f;
                    if (Singleton<AttributeManager>.Instance != null)
                    {
                        Faction actualFaction = overrideAttrs?.attackerFactionOverride ?? attackerFaction;
                        if (actualFaction == Faction.Plant)
                        {
                            elationMultiplier = Singleton<AttributeManager>.Instance.GetFloatAttribute("ElationDamageMultiplier");
                            // Same rule as Ash, read from ElationDamageMultiplier.
                            damageMultiplier = elationMultiplier / 100f;
                        }
                        else
                        {
                            damageMultiplier = 1f;
                        }
                    }
                    break;
                }

            default:
                damageMultiplier = 1f;
                break;
        }

        // === 附加倍率 ===
        float additionalMultiplier = 1f;
        // Defaults to 1; an override of 0 zeroes the whole hit.
        if (overrideAttrs != null && overrideAttrs.additionalMultiplier.HasValue)
            additionalMultiplier = overrideAttrs.additionalMultiplier.Value;

        // === 防御区 ===
        float damageReduction;
        float reductionMultiplier;
        if (isTrueDamage)
        {
            damageReduction = 0f;
            reductionMultiplier = 1f;
        }
        else
        {
            damageReduction = (overrideAttrs?.damageReductionOverride ?? defenderAttrs.totalDamageReduction);
            // The clamp keeps the multiplier between 0 and 1. For example, 30 gives 0.7, and 150
            // is treated as 100, giving 0.
            damageReduction = Mathf.Clamp(damageReduction, 0f, 100f);
            reductionMultiplier = 1f - (damageReduction / 100f);
        }

        // === 易伤区 ===
        float vulnerability;
        float vulnerabilityMultiplier;
        if (isTrueDamage)
        {
            vulnerability = 0f;
            vulnerabilityMultiplier = 1f;
        }
        else
        {
            vulnerability = (overrideAttrs?.vulnerabilityOverride ?? defenderAttrs.totalVulnerability);
            // Vulnerability has only a lower bound: 20 gives 1.2, negative values become 0, and
            // large values are not capped.
            vulnerability = Mathf.Max(0f, vulnerability);
            vulnerabilityMultiplier = 1f + (vulnerability / 100f);
        }

        // === 最终伤害 ===
        float finalDamage = attackerAttack * attackZone * critZone * damageMultiplier * additionalMultiplier * reductionMultiplier * vulnerabilityMultiplier;
        // The fractional total is kept as RawDamage and rounded to Amount inside FromRaw. The
        // named arguments fill the result fields exactly as written here, so AttackZone receives
        // the resolved attack value and DefenseZone the level-versus-defense ratio. allyDamage is
        // always 1.
        DamageResult result = DamageResult.FromRaw(
            raw: finalDamage,
            type: dmgType,
            source: attacker,
            target: defender,
            isCrit: isCrit,
            attackZone: attackerAttack,
            defenseZone: attackZone,
            critZone: critZone,
            attributeMultiplier: damageMultiplier,
            additionalMultiplier: additionalMultiplier,
            allyDamage: 1f,
            isExplosion: info.IsExplosion,
            damageReductionZone: reductionMultiplier,
            vulnerabilityZone: vulnerabilityMultiplier
        );

        string attackerName = attacker != null ? attacker.name : "Environment";
        string defenderName = defender != null ? defender.name : "Unknown";
        // True damage is marked only in the log text; the DamageType stored in the result is
        // unchanged.
        string typeDisplay = isTrueDamage ? $"{dmgType}(真实)" : dmgType.ToString();
        Debug.Log($"[DamageCalculator] {attackerName} -> {defenderName} | " +
            $"Type: {typeDisplay} | " +
            $"RawDamage: {finalDamage:F2} | FinalAmount: {result.Amount} | Crit: {isCrit} | " +
            $"DmgReduction: {damageReduction:F1}% | Vulnerability: {vulnerability:F1}%");


        // Event listeners receive the result before the caller does. Calculate itself does not
        // change the defender's health; it only returns the computed Amount.
        EventHandler.CallDamageCalculator(result);
        return result;
    }
}
