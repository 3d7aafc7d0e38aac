/*
 * Editor-creatable template with the shield-to-attack percentage and the attack cap as a
 * percentage of base attack. CreateInstance copies both into the safe-payload enhancement.
 */
using UnityEngine;

/// <summary>
/// 星间构筑·安全载荷 SO 模板
/// </summary>
[CreateAssetMenu(fileName = "星间构筑•安全载荷", menuName = "增强效果/存护/星间构筑•安全载荷")]
public class PreservationSafePayloadEnhancementSO : EnhancementSO
{
    [Header("安全载荷配置")]
    [Tooltip("护盾量转化为攻击力的百分比")]
    public float shieldToAttackPercent = 40f;
    [Tooltip("攻击力上限为基础攻击力的百分比")]
    public float attackCapPercent = 120f;

    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        return new PreservationSafePayloadEnhancement(this);
    }
}
