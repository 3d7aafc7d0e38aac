/*
 * Asset holding the crit-rate bonus applied while shielded; CreateInstance builds a
 * PreservationFocusEnhancement that copies it once.
 */
using UnityEngine;

/// <summary>
/// 构筑•专注 - ScriptableObject模板
/// 配置数值，作为Asset保存
/// 法则效果：持盾植物暴击率修饰
/// </summary>
[CreateAssetMenu(fileName = "构筑•专注", menuName = "增强效果/存护/构筑•专注")]
public class PreservationFocusEnhancementSO : EnhancementSO
{
    [Header("专注配置")]
    [Tooltip("持有护盾时暴击率提高百分比")]
    public float critRateBonus = 16f;

    public override Enhancement CreateInstance()
    {
        return new PreservationFocusEnhancement(this);
    }
}
