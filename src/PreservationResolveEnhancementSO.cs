using UnityEngine;

/// <summary>
/// 构筑·坚定 SO 模板
/// </summary>
[CreateAssetMenu(fileName = "构筑•坚定", menuName = "增强效果/存护/构筑•坚定")]
public class PreservationResolveEnhancementSO : EnhancementSO
{
    [Header("坚定配置")]
    [Tooltip("持有护盾时伤害减免百分比")]
    public float damageReduction = 16f;

    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        // The reduction value is copied when the instance is created.
        return new PreservationResolveEnhancement(this);
    }
}
