/*
 * Editor-creatable template holding the dispel chance as a percentage (default 20). CreateInstance
 * passes it to the reversion enhancement's constructor.
 */
using UnityEngine;

/// <summary>
/// 构筑·回转 SO 模板
/// </summary>
[CreateAssetMenu(fileName = "构筑•回转", menuName = "增强效果/存护/构筑•回转")]
public class PreservationReversionEnhancementSO : EnhancementSO
{
    [Header("回转配置")]
    [Tooltip("解除负面效果的概率")]
    public float dispelProbability = 20f;
    
    /// <summary>
    /// 创建增强效果实例
    /// </summary>
    /// <returns>增强效果实例</returns>
    public override Enhancement CreateInstance()
    {
        return new PreservationReversionEnhancement(this);
    }
}
