/*
 * Holds five ground hexagon sprites and maps the integer setting index 0 to 4 onto them. A static
 * method gives display names for the same indices, so the index order must match in both switches.
 */
using UnityEngine;

/// <summary>
/// 地面图形配置数据
/// 定义游戏中所有地面六边形背景贴图的资源引用
/// </summary>
[CreateAssetMenu(fileName = "GroundGraphicsSO", menuName = "Settings/Ground Graphics Config")]
public class GroundGraphicsSO : ScriptableObject
{
    [Header("地面图形贴图")]
    [Tooltip("深哑灰细金属勾边六边形")]
    public Sprite darkMattGrayMetalEdgeHexagon;

    [Tooltip("高对比黑灰哑面局部高光六边形")]
    public Sprite highContrastBlackGrayMatteHighlightHexagon;

    [Tooltip("均匀中灰柔光微弱内阴影六边形")]
    public Sprite uniformMidGraySoftLightInnerShadowHexagon;

    [Tooltip("浅灰颗粒强反差暗角六边形")]
    public Sprite lightGrayGranularStrongContrastVignetteHexagon;

    [Tooltip("中灰渐变中心柔和高光六边形")]
    public Sprite midGrayGradientCenterSoftHighlightHexagon;

    /// <summary>
    /// 根据地面图形索引获取对应的贴图
    /// </summary>
    /// <param name="index">地面图形索引</param>
    /// <returns>对应的地面贴图</returns>
    public Sprite GetGroundGraphicByIndex(int index)
    {
        // An out-of-range index such as -1 or 7 returns index 2's sprite, while GetGraphicName
        // returns "未知" for the same index.
        switch (index)
        {
            case 0:
                return darkMattGrayMetalEdgeHexagon;
            case 1:
                return highContrastBlackGrayMatteHighlightHexagon;
            case 2:
                return uniformMidGraySoftLightInnerShadowHexagon;
            case 3:
                return lightGrayGranularStrongContrastVignetteHexagon;
            case 4:
                return midGrayGradientCenterSoftHighlightHexagon;
            default:
                return uniformMidGraySoftLightInnerShadowHexagon; // 默认使用均匀中灰柔光微弱内阴影六边形
        }
    }

    /// <summary>
    /// 获取地面图形的显示名称
    /// </summary>
    /// <param name="index">地面图形索引</param>
    /// <returns>地面图形名称</returns>
    public static string GetGraphicName(int index)
    {
        // Static, so names can be read without loading this asset; each case must name the sprite
        // returned for that index above.
        switch (index)
        {
            case 0:
                return "深哑灰细金属勾边六边形";
            case 1:
                return "高对比黑灰哑面局部高光六边形";
            case 2:
                return "均匀中灰柔光微弱内阴影六边形";
            case 3:
                return "浅灰颗粒强反差暗角六边形";
            case 4:
                return "中灰渐变中心柔和高光六边形";
            default:
                return "未知";
        }
    }
}
