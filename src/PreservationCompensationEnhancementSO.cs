/*
 * Asset with the shield percentage of the killed entity's total health and the shield type;
 * CreateInstance builds the runtime effect, which copies both.
 */
using UnityEngine;

/// <summary>
/// 构筑•补偿 - ScriptableObject模板
/// 配置数值，作为Asset保存
/// 法则效果：击杀时我方植物获得护盾
/// </summary>
[CreateAssetMenuAttribute(fileName = "构筑•补偿", menuName = "增强效果/存护/构筑•补偿")]
public class PreservationCompensationEnhancementSO : EnhancementSO
{
    [Header("补偿配置")]
    [Tooltip("击杀后获得护盾为最大生命值的百分比")]
    public float shieldPercentOfMaxHP = 5f;
    
    [Tooltip("护盾类型")]
    public ShieldType shieldType = ShieldType.PreservationShield;

    public override Enhancement CreateInstance()
    {
        return new PreservationCompensationEnhancement(this);
    }
}
