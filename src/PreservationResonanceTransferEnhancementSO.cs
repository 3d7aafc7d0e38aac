/*
 * Editor-creatable template for the counter-damage percentages. The field-wide share defaults to
 * 0, so by default only the attacker's own shield counts. CreateInstance copies both values into
 * the runtime enhancement.
 */
using UnityEngine;

/// <summary>
/// 神性构筑·谐振传递 SO 模板
/// </summary>
[CreateAssetMenuAttribute(fileName = "神性构筑•谐振传递", menuName = "增强效果/存护/神性构筑•谐振传递")]
public class PreservationResonanceTransferEnhancementSO : EnhancementSO
{
    [Header("谐振传递配置")]
    [Tooltip("反震伤害为自身护盾量的百分比")]
    public float selfShieldPercent = 60f;
    [Tooltip("反震伤害额外计算全场植物护盾总量的百分比")]
    public float allShieldPercent = 0f;

    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        return new PreservationResonanceTransferEnhancement(this);
    }
}
