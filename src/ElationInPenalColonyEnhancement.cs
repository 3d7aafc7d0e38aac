/*
 * While active, adds durationBonus to the ElationMomentDuration float attribute, keyed by
 * uniqueId, and removes it again on deactivation.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "《在流放地》", menuName = "增强效果/欢愉/《在流放地》")]
public class ElationInPenalColonyEnhancementSO:EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationInPenalColonyEnhancement(this);
    public float durationBonus = 1f;
}

[System.Serializable]
public class ElationInPenalColonyEnhancement : Enhancement
{
    private float durationBonus;
    public ElationInPenalColonyEnhancement(EnhancementSO t) : base(t)
    {
        // The value is read once from the template here, so edits to the asset afterwards do not
        // reach this instance.
        durationBonus = ((ElationInPenalColonyEnhancementSO)t).durationBonus;
    }
    public override void Activate()
    {
        Singleton<AttributeManager>.Instance.AddFloatModifier(
            "ElationMomentDuration", durationBonus, uniqueId);
    }
    public override void Deactivate()
    {
        Singleton<AttributeManager>.Instance.RemoveFloatModifier(
            "ElationMomentDuration", uniqueId);
    }
}
