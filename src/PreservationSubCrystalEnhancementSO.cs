/*
 * Editor-creatable template holding a shield percentage (default 24) and a shield type.
 * CreateInstance passes this asset to the PreservationSubCrystalEnhancement constructor.
 */
using UnityEngine;

/// <summary>
/// 星间构筑·亚共晶体 SO 模板
/// </summary>
[CreateAssetMenu(fileName = "星间构筑•亚共晶体", menuName = "增强效果/存护/星间构筑•亚共晶体")]
public class PreservationSubCrystalEnhancementSO : EnhancementSO
{
    [Header("亚共晶体配置")]
    [Tooltip("自身获得护盾为提供护盾量的百分比")]
    public float selfShieldPercent = 24f;
    [Tooltip("护盾类型")]
    public ShieldType shieldType = ShieldType.PreservationShield;

    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        return new PreservationSubCrystalEnhancement(this);
    }
}
