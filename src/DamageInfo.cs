/// <summary>
/// Describes one incoming hit for DamageCalculator.Calculate: who caused it, its element type,
/// whether it is an explosion, and optional attack and override data. FromSource leaves InputAttack
/// null, so the source's own totalAttack is used. FromFloat and FromInt set InputAttack directly
/// and allow a null source for environmental damage. Every factory leaves attributeOverride null,
/// so callers must assign overrides afterwards.
/// </summary>
public struct DamageInfo
{
    // === 基本字段 ===
    public Entity Source;
    public DamageType Type;
    public bool IsExplosion;

    // === 攻击力直传 ===
    public float? InputAttack;

    public DamageCalculator.AttributeOverride attributeOverride;

    // === 兼容旧构造方式 ===
    public static DamageInfo FromSource(Entity source, DamageType type = DamageType.None, bool isExplosion = false)
    {
        return new DamageInfo
        {
            Source = source,
            Type = type,
            IsExplosion = isExplosion,
            InputAttack = null,
            attributeOverride = null // 旧系统无覆盖
        };
    }

    // === 新版构造方式 ===
    public static DamageInfo FromFloat(float attackValue, DamageType type = DamageType.None, Entity source = null, bool isExplosion = false)
    {
        return new DamageInfo
        {
            Source = source,
            Type = type,
            IsExplosion = isExplosion,
            InputAttack = attackValue, // 直接使用攻击力
            attributeOverride = null
        };
    }

    // === 兼容写法：允许 int 值直接传入 ===
    public static DamageInfo FromInt(int attackValue, DamageType type = DamageType.None, Entity source = null, bool isExplosion = false)
    {
        return FromFloat(attackValue, type, source, isExplosion);
    }
}
