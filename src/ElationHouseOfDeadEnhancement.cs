/*
 * While active, adds two int modifiers under the same uniqueId: a flat amount to
 * ElationMaskTrueDamage and a per-mark-stack amount to ElationMarkDamagePerStack. Deactivate
 * removes both by that id.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Elation_HouseOfDead", menuName = "增强效果/欢愉/《死屋手记》")]
public class ElationHouseOfDeadEnhancementSO:EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationHouseOfDeadEnhancement(this);
    [Tooltip("面具固定伤害提高量")]
    public int flatDamageBonus = 20;
    [Tooltip("每层印记额外固定伤害加成")]
    public int damagePerMark = 5;
}

[System.Serializable]
public class ElationHouseOfDeadEnhancement : Enhancement
{
    private int flatDamageBonus;
    private int damagePerMark;
    public ElationHouseOfDeadEnhancement(EnhancementSO t) : base(t)
    {
        // Both values are copied from the template at construction, so later edits to the asset do
        // not change an existing instance.
        flatDamageBonus = ((ElationHouseOfDeadEnhancementSO)t).flatDamageBonus;
        damagePerMark = ((ElationHouseOfDeadEnhancementSO)t).damagePerMark;
    }
    public override void Activate()
    {
        Singleton<AttributeManager>.Instance.AddIntModifier(
            "ElationMaskTrueDamage", flatDamageBonus, uniqueId);
        // Both modifiers share uniqueId as their key but target different attributes, and the two
        // removals in Deactivate pair with these two additions attribute by attribute.
        Singleton<AttributeManager>.Instance.AddIntModifier(
            "ElationMarkDamagePerStack", damagePerMark, uniqueId);
    }
    public override void Deactivate()
    {
        Singleton<AttributeManager>.Instance.RemoveIntModifier(
            "ElationMaskTrueDamage", uniqueId);
        Singleton<AttributeManager>.Instance.RemoveIntModifier(
            "ElationMarkDamagePerStack", uniqueId);
    }
}
