/*
 * Holds a critical rate bonus and a critical damage bonus, both as percent values, and builds a
 * LaplacePrismEnhancement from this asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "拉普拉克棱镜", menuName = "增强效果/奇物/拉普拉克棱镜")]
public class LaplacePrismEnhancementSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new LaplacePrismEnhancement(this);
    }

    [Header("拉普拉克棱镜配置")]
    public float critRateBonus = 30f;   
    public float critDamageBonus = 40f; 
}
