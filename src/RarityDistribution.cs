/*
 * Serializable list of per-star card counts; Create builds one-, two- and three-star entries in
 * that order.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 祝福稀有度分布：每个星级各生成多少张卡片。
/// </summary>
[Serializable]
public class RarityDistribution
{
    public List<RarityRequirement> Requirements = new List<RarityRequirement>();

    /// <summary>
    /// 按 1星、2星、3星 的数量创建分布
    /// </summary>
    public static RarityDistribution Create(int oneStar, int twoStar, int threeStar)
    {
        var distribution = new RarityDistribution();
        distribution.Requirements.Add(new RarityRequirement(BlsRarity.OneStar, oneStar));
        distribution.Requirements.Add(new RarityRequirement(BlsRarity.TwoStar, twoStar));
        distribution.Requirements.Add(new RarityRequirement(BlsRarity.ThreeStar, threeStar));
        return distribution;
    }
}

/// <summary>
/// 单个星级的数量要求
/// </summary>
[Serializable]
public class RarityRequirement
{
    public BlsRarity Rarity;
    public int Count;

    public RarityRequirement()
    {
    }

    public RarityRequirement(BlsRarity rarity, int count)
    {
        Rarity = rarity;
        // Negative counts clamp to zero, so Create(2, -1, 1) stores 2, 0 and 1; the parameterless
        // constructor leaves Count at 0.
        Count = Math.Max(0, count);
    }
}
