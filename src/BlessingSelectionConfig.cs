/*
 * Describes one blessing selection session: the generation settings and whether cards show the
 * enhanced version, plus a text summary and the per-round card count.
 */
using System.Linq;

/// <summary>
/// 祝福选择会话配置：生成方式与是否以强化版本展示。
/// </summary>
public class BlessingSelectionConfig : ISelectionConfig
{
    public BlessingGenerationConfig GenerationConfig;
    public bool ShowEnhanced;

    public BlessingSelectionConfig(BlessingGenerationConfig generation, bool showEnhanced)
    {
        GenerationConfig = generation;
        ShowEnhanced = showEnhanced;
    }

    public string GetDescription()
    {
        // Example: SpecificRarity, TwoStar, Count 3 and ShowEnhanced give "2星祝福 x3（强化）".
        if (GenerationConfig == null) return "无生成配置";

        string enhancedText = ShowEnhanced ? "（强化）" : "";
        switch (GenerationConfig.Type)
        {
            case GenerationType.SpecificRarity:
                return $"{RarityText(GenerationConfig.Rarity)}祝福 x{GenerationConfig.Count}{enhancedText}";
            case GenerationType.RarityDistribution:
                // Null requirements give empty parentheses and null entries are skipped; the count
                // after 按分布祝福 is GenerationConfig.Count, not the sum of the requirements.
                string parts = GenerationConfig.Distribution?.Requirements == null
                    ? ""
                    : string.Join(", ", GenerationConfig.Distribution.Requirements
                        .Where(r => r != null)
                        .Select(r => $"{RarityText(r.Rarity)}x{r.Count}"));
                return $"按分布祝福 x{GenerationConfig.Count} ({parts}){enhancedText}";
            default:
                return $"随机祝福 x{GenerationConfig.Count}{enhancedText}";
        }
    }

    public int GetItemCount()
    {
        // Returns 0 when no generation config is set.
        return GenerationConfig?.Count ?? 0;
    }

    private static string RarityText(BlsRarity rarity)
    {
        // Rarities other than the three star values fall back to the enum name.
        return rarity switch
        {
            BlsRarity.OneStar => "1星",
            BlsRarity.TwoStar => "2星",
            BlsRarity.ThreeStar => "3星",
            _ => rarity.ToString()
        };
    }
}
