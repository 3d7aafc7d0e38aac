/*
 * Asset holding the crit-damage bonus; CreateInstance builds a PreservationBurstEnhancement that
 * copies the value when it is constructed.
 */
using UnityEngine;

/// <summary>
/// 构筑•迸发 - ScriptableObject模板
/// 配置数值，作为Asset保存
/// 法则效果：持盾植物暴击伤害修饰
/// </summary>
[CreateAssetMenu(fileName = "构筑•迸发", menuName = "增强效果/存护/构筑•迸发")]
public class PreservationBurstEnhancementSO : EnhancementSO
{
    [Header("迸发配置")]
    [Tooltip("持有护盾时暴击伤害提高百分比")]
    public float critDamageBonus = 30f;

    public override Enhancement CreateInstance()
    {
        return new PreservationBurstEnhancement(this);
    }
}
