/*
 * Asset with the attack and defense percentages and the buff duration in seconds; CreateInstance
 * builds the runtime effect, which copies all three values once.
 */
using UnityEngine;

/// <summary>
/// 星间构筑•迸裂晶格 - ScriptableObject模板
/// 配置数值，作为Asset保存
/// 法则效果：植物护盾破碎后临时提升攻防
/// </summary>
[CreateAssetMenu(fileName = "星间构筑•迸裂晶格", menuName = "增强效果/存护/星间构筑•迸裂晶格")]
public class PreservationBurstLatticeEnhancementSO : EnhancementSO
{
    [Header("迸裂晶格配置")]
    [Tooltip("攻击力提升百分比")]
    public float attackBonus = 100f;
    
    [Tooltip("防御力提升百分比")]
    public float defenseBonus = 100f;
    
    [Tooltip("持续时间（秒）")]
    public float duration = 5f;

    public override Enhancement CreateInstance()
    {
        return new PreservationBurstLatticeEnhancement(this);
    }
}
