/*
 * An asset listing one path's blessings. The star-count properties and GetBlessingsByRarity scan
 * Blessings on every call and skip null entries, so their results always reflect the list as it
 * currently stands.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 命途祝福配置
/// </summary>
/// <remarks>
/// 每个命途可包含多个祝福，每个祝福有1-3个星级，可随机获得。
/// </remarks>
[CreateAssetMenu(fileName = "New Path Blessings", menuName = "祝福/Path Blessings")]
public class PathBlessingsSO : ScriptableObject
{
    [Header("命途信息")]
    public PathSO PathSO;
    
    /// <summary>1星祝福数量</summary>
    public int OneStarCount => GetBlessingCountByRarity(BlsRarity.OneStar);
    
    /// <summary>2星祝福数量</summary>
    public int TwoStarCount => GetBlessingCountByRarity(BlsRarity.TwoStar);
    
    /// <summary>3星祝福数量</summary>
    public int ThreeStarCount => GetBlessingCountByRarity(BlsRarity.ThreeStar);
    
    private int GetBlessingCountByRarity(BlsRarity rarity)
    {
        int count = 0;
        // Counting and filtering share the same test, so each count equals the length of the list
        // GetBlessingsByRarity returns for that rarity.
        foreach (var blessing in Blessings)
        {
            if (blessing != null && blessing.rarity == rarity)
            {
                count++;
            }
        }
        return count;
    }
    
    /// <summary>
    /// 获取指定稀有度的祝福列表
    /// </summary>
    /// <param name="rarity">祝福稀有度</param>
    /// <returns>该稀有度的祝福列表</returns>
    public List<BlessingSO> GetBlessingsByRarity(BlsRarity rarity)
    {
        // A new list is returned on each call, so changing it does not change Blessings. An empty
        // list comes back when no blessing has the requested rarity.
        List<BlessingSO> results = new List<BlessingSO>();
        
        foreach (var blessing in Blessings)
        {
            if (blessing != null && blessing.rarity == rarity)
            {
                results.Add(blessing);
            }
        }
        
        return results;
    }

    [Header("祝福列表")]
    public List<BlessingSO> Blessings = new List<BlessingSO>();
}
