/// <summary>
/// 祝福卡片的生成方式：随机、指定稀有度或按稀有度分布，以及每轮生成数量。
/// </summary>
public class BlessingGenerationConfig
{
    public int Count;
    public GenerationType Type;
    public BlsRarity Rarity;
    public RarityDistribution Distribution;

    /// <summary>
    /// Sets only Count and Type; Rarity and Distribution stay at their defaults.
    /// </summary>
    public BlessingGenerationConfig(int count, GenerationType type)
    {
        Count = count;
        Type = type;
    }

    /// <summary>
    /// Fixes Type to SpecificRarity along with the rarity, so the two cannot disagree.
    /// </summary>
    public BlessingGenerationConfig(int count, BlsRarity rarity)
    {
        Count = count;
        Type = GenerationType.SpecificRarity;
        Rarity = rarity;
    }

    /// <summary>
    /// Fixes Type to RarityDistribution along with the distribution.
    /// </summary>
    public BlessingGenerationConfig(int count, RarityDistribution distribution)
    {
        Count = count;
        Type = GenerationType.RarityDistribution;
        Distribution = distribution;
    }
}
