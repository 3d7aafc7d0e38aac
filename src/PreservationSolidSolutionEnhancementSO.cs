/*
 * Editor-creatable template holding the defense percentage added to counter damage (default 60).
 * The solid-solution enhancement copies it into counterPercentToAdd.
 */
using UnityEngine;

/// <summary>
/// 星间构筑·固溶强化 SO 模板
/// </summary>
[CreateAssetMenu(fileName = "星间构筑•固溶强化", menuName = "增强效果/存护/星间构筑•固溶强化")]
public class PreservationSolidSolutionEnhancementSO : EnhancementSO
{
    [Header("固溶强化配置")]
    [Tooltip("反震伤害额外增加防御力的百分比")]
    public float defenseToCounterPercent = 60f;

    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        return new PreservationSolidSolutionEnhancement(this);
    }
}
