/*
 * Editor-creatable template holding the per-blessing defense percent and the stack limit.
 * CreateInstance passes it to the stacking-defense enhancement.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PreservationStackDefenseEnhancementSO", menuName = "增强效果/存护/构筑•聚塑")]
public class PreservationStackDefenseEnhancementSO : EnhancementSO
{
    [Header("聚塑配置")]
    [Tooltip("每个存护祝福提供的防御力百分比")]
    public float defensePercentPerBlessing = 6f;
    [Tooltip("最大叠加层数")]
    public int maxStacks = 6;
    
    public override Enhancement CreateInstance()
    {
        return new PreservationStackDefenseEnhancement(this);
    }
}
