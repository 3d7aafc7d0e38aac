/*
 * While active, adds bonusVulnPerStack to the ElationMarkVulnerabilityPerStack float attribute
 * under uniqueId and removes it on deactivation. The tooltip treats the value as a percentage per
 * mark stack.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Elation_Idiot", menuName = "增强效果/欢愉/《白痴》")]
public class ElationIdiotEnhancementSO:EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationIdiotEnhancement(this);
    [Tooltip("每层印记额外易伤百分比")]
    public float bonusVulnPerStack = 1f;
}

[System.Serializable]
public class ElationIdiotEnhancement : Enhancement
{
    private float bonusVulnPerStack;
    public ElationIdiotEnhancement(EnhancementSO t) : base(t)
    {
        bonusVulnPerStack = ((ElationIdiotEnhancementSO)t).bonusVulnPerStack;
    }
    public override void Activate()
    {
        // The value is added as given, not negated, so a positive setting raises the per-stack
        // vulnerability.
        Singleton<AttributeManager>.Instance.AddFloatModifier(
            "ElationMarkVulnerabilityPerStack", bonusVulnPerStack, uniqueId);
    }
    public override void Deactivate()
    {
        Singleton<AttributeManager>.Instance.RemoveFloatModifier(
            "ElationMarkVulnerabilityPerStack", uniqueId);
    }
}
