using UnityEngine;

/// <summary>
/// 构筑·专注 SO 模板
/// </summary>
[CreateAssetMenu(fileName = "构筑•专注", menuName = "增强效果/存护/构筑•专注")]
public class PreservationFocusEnhancementSO : EnhancementSO
{
    /// <summary>
    /// 暴击率提升加成（百分比点）
    /// </summary>
    [Tooltip("暴击率提升加成（百分比点）")]
    public float critRateBonus = 38f;

    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        // Each call builds a new runtime instance that copies the bonus at construction, so
        // editing the asset later does not change instances already created.
        return new PreservationFocusEnhancement(this);
    }
}
