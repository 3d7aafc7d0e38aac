/*
 * Holds one calculated hit: the participants, the type, the unrounded damage and its integer
 * amount, the crit flag, and each multiplier zone that produced it. FromRaw is the builder
 * DamageCalculator uses. It rounds raw with Mathf.RoundToInt, which sends halves to the even
 * integer (2.5 becomes 2), and marks the result as calculated.
 */
using UnityEngine;

public struct DamageResult
{
    
    public Entity Source;
    public Entity Target;
    public DamageType Type;
    public bool IsExplosion;
    public float RawDamage;
    public int Amount;
    public bool IsCritical;

    public float AttackZone;
    public float DefenseZone;
    public float CritZone;
    public float AttributeMultiplier;
    public float AdditionalMultiplier;
    public float AllyDamageBonus;
    public float DamageReductionZone;  // 减伤区
    public float VulnerabilityZone;    // 易伤区

    /// <summary>
    /// A default DamageResult has this flag false, which tells it apart from any result built
    /// through FromRaw.
    /// </summary>
    public bool DamageCalculated;
    /// <summary>
    /// FromRaw never sets this field, so it is true only when some other code assigns it.
    /// </summary>
    public bool isNull;

    public static DamageResult FromRaw(
        float raw,
        DamageType type,
        Entity source,
        Entity target,
        bool isCrit,
        float attackZone = 0f,
        float defenseZone = 1f,
        float critZone = 1f,
        float attributeMultiplier = 1f,
        float additionalMultiplier = 1f,
        float allyDamage = 1f,
        bool isExplosion = false,
        float damageReductionZone = 1f,
        float vulnerabilityZone = 1f)
    {
        return new DamageResult
        {
            Source = source,
            Target = target,
            Type = type,
            IsExplosion = isExplosion,
            RawDamage = raw,
            Amount = Mathf.RoundToInt(raw),
            IsCritical = isCrit,
            AttackZone = attackZone,
            DefenseZone = defenseZone,
            CritZone = critZone,
            AttributeMultiplier = attributeMultiplier,
            AdditionalMultiplier = additionalMultiplier,
            AllyDamageBonus = allyDamage,
            DamageReductionZone = damageReductionZone,
            VulnerabilityZone = vulnerabilityZone,
            DamageCalculated = true
        };
    }

}
