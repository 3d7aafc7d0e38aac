/*
 * Defines an asset template and the effect it creates. While active, the effect subtracts
 * intervalReduction from the ElationMaskInterval float attribute through AttributeManager, keyed
 * by the instance's uniqueId, so Deactivate removes exactly that modifier.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "《城堡》", menuName = "增强效果/欢愉/《城堡》")]
public class ElationCastleEnhancementSO:EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationCastleEnhancement(this);
    public float intervalReduction = 1f; // 一秒
}

[System.Serializable]
public class ElationCastleEnhancement : Enhancement
{
    private float intervalReduction;
    public ElationCastleEnhancement(EnhancementSO t) : base(t)
    {
        intervalReduction = ((ElationCastleEnhancementSO)t).intervalReduction;
    }
    public override void Activate()
    {
        // The amount is negated here, so a positive setting lowers the attribute.
        Singleton<AttributeManager>.Instance.AddFloatModifier(
            "ElationMaskInterval", -intervalReduction, uniqueId);
    }
    public override void Deactivate()
    {
        Singleton<AttributeManager>.Instance.RemoveFloatModifier(
            "ElationMaskInterval", uniqueId);
    }
}
