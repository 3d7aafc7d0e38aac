/*
 * While active, adds damagePercent to the ElationDamageMultiplier float attribute under uniqueId
 * and removes it on deactivation. The tooltip describes the value as a percentage increase to the
 * player side's elation damage.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Elation_Laughter", menuName = "增强效果/欢愉/《笑——论滑稽的意义》")]
public class ElationLaughterEnhancementSO:EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationLaughterEnhancement(this);
    [Tooltip("对我方欢愉属性伤害的百分比提升")]
    public float damagePercent = 20f;
}

[System.Serializable]
public class ElationLaughterEnhancement : Enhancement
{
    private float damagePercent;
    public ElationLaughterEnhancement(EnhancementSO so) : base(so)
    {
        damagePercent = ((ElationLaughterEnhancementSO)so).damagePercent;
    }
    public override void Activate()
    {
        // Skips when the manager has no instance or the bonus is zero, so a zero setting adds no
        // modifier at all.
        if (Singleton<AttributeManager>.Instance != null && damagePercent != 0f)
        {
            Singleton<AttributeManager>.Instance
                .AddFloatModifier("ElationDamageMultiplier", damagePercent, uniqueId);
        }
    }
    public override void Deactivate()
    {
        // Removal is guarded only by the instance check, so it also runs when Activate added
        // nothing.
        if (Singleton<AttributeManager>.Instance != null)
        {
            Singleton<AttributeManager>.Instance
                .RemoveFloatModifier("ElationDamageMultiplier", uniqueId);
        }
    }
}
