/*
 * Editor-creatable template holding the counter-damage bonus in percent (default 20).
 * CreateInstance passes it to the shear-structure enhancement.
 */
using UnityEngine;

/// <summary>
/// 星间构筑·切变结构 SO 模板
/// </summary>
[CreateAssetMenu(fileName = "星间构筑•切变结构", menuName = "增强效果/存护/星间构筑•切变结构")]
public class PreservationShearStructureEnhancementSO : EnhancementSO
{
    [Header("切变结构配置")]
    [Tooltip("反震伤害提高百分比")]
    public float counterDamageBonus = 20f;

    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        return new PreservationShearStructureEnhancement(this);
    }
}
