/*
 * Editor-creatable template with the damage-to-shield percentage and the shield type.
 * CreateInstance hands it to the mending enhancement, which copies both values.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "构筑•弥合", menuName = "增强效果/存护/构筑•弥合")]
public class PreservationMendingEnhancementSO : EnhancementSO
{
    [Header("弥合配置")]
    [Tooltip("获得护盾为受到伤害的百分比")]
    public float shieldPercentOfDamage = 12f;
    [Tooltip("护盾类型")]
    public ShieldType shieldType = ShieldType.PreservationShield;

    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        return new PreservationMendingEnhancement(this);
    }
}
