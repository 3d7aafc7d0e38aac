/*
 * Editor-creatable template holding the health percentage (default 25) and the shield type.
 * CreateInstance passes it to the sentry enhancement, which copies both.
 */
using UnityEngine;
/// <summary>
/// 构筑·哨戒 SO 模板
/// </summary>
[CreateAssetMenu(fileName = "构筑•哨戒", menuName = "增强效果/存护/构筑•哨戒")]
public class PreservationSentryEnhancementSO : EnhancementSO
{
    [Header("哨戒配置")]
    [Tooltip("护盾值为生命值的百分比")]
    public float shieldPercentage = 25f;
    [Tooltip("护盾类型")]
    public ShieldType shieldType = ShieldType.PreservationShield;

    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        return new PreservationSentryEnhancement(this);
    }
}
