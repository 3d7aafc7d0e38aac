/*
 * Editor-creatable template holding the drain percentage. CreateInstance builds the runtime
 * enhancement, whose constructor copies shieldCostPercent from this asset.
 */
using UnityEngine;

/// <summary>
/// 神性构筑·宏观偏析 SO 模板
/// </summary>
[CreateAssetMenu(fileName = "神性构筑•宏观偏析", menuName = "增强效果/存护/神性构筑•宏观偏析")]
public class PreservationMacroSegregationEnhancementSO : EnhancementSO
{
    [Header("宏观偏析配置")]
    [Tooltip("转移护盾消耗为伤害的百分比")]
    public float shieldCostPercent = 150f;

    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        return new PreservationMacroSegregationEnhancement(this);
    }
}
