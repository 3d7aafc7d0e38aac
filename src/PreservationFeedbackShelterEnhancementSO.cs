/*
 * Asset holding the per-plant trigger chance and the shield size, both as percentages (75 means
 * 75%), plus the shield type; CreateInstance builds the runtime effect.
 */
using UnityEngine;

/// <summary>
/// 星间构筑•回馈庇护 - ScriptableObject模板
/// 配置数值，作为Asset保存
/// 法则效果：波次开始时概率给予我方植物护盾
/// </summary>
[CreateAssetMenu(fileName = "星间构筑•回馈庇护", menuName = "增强效果/存护/星间构筑•回馈庇护")]
public class PreservationFeedbackShelterEnhancementSO : EnhancementSO
{
    [Header("回馈庇护配置")]
    [Tooltip("触发概率")]
    public float triggerProbability = 75f;
    
    [Tooltip("护盾值为生命值上限的百分比")]
    public float shieldPercentOfMaxHP = 20f;
    
    [Tooltip("护盾类型")]
    public ShieldType shieldType = ShieldType.PreservationShield;

    public override Enhancement CreateInstance()
    {
        return new PreservationFeedbackShelterEnhancement(this);
    }
}
