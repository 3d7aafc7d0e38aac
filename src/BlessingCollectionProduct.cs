/*
 * Wraps a BlessingSO as an ICollectionProduct whose discovered flag is fixed at construction; the
 * manager creates new instances on each refresh, so the flag follows the save data only through
 * those rebuilds. Undiscovered blessings return a placeholder name and description and no icon.
 * Rarity is mapped one way for the background and another for the stars, and the shop-style
 * members return fixed values.
 */
using UnityEngine;

/// <summary>
/// 祝福图鉴产品
/// 实现ICollectionProduct接口，将BlessingSO适配为图鉴系统中的产品
/// </summary>
public class BlessingCollectionProduct : ICollectionProduct
{
    private BlessingSO blessing;
    private bool isDiscovered;
    
    public BlessingCollectionProduct(BlessingSO blessing, bool isDiscovered)
    {
        this.blessing = blessing;
        this.isDiscovered = isDiscovered;
    }
    
    /// <summary>
    /// 获取对应的祝福SO
    /// </summary>
    public BlessingSO GetBlessing() => blessing;
    
    /// <summary>
    /// 是否已发现
    /// </summary>
    public bool IsDiscovered() => isDiscovered;
    
    /// <summary>
    /// The ID is the blessing name, the same key the save data uses for discovery.
    /// </summary>
    public string GetProductID() => blessing.BlessingName;   
    public string GetProductName()
    {
        if (!isDiscovered) return "???";
        return blessing.BlessingName;
    }
    
    public string GetProductDescription()
    {
        if (!isDiscovered) return "尚未获得此祝福";
        
        string desc = blessing.BlessingDescription;
        
        // 如果可强化，显示强化后描述（只显示第一等级）
        if (blessing.CanBeEnhanced && !string.IsNullOrEmpty(blessing.EnhancedDescription))
        {
            // E.g. description "A" with enhanced text "B" gives "A", a blank line, the 「强化后」
            // label, then "B".
            return $"{desc}\n\n「强化后」\n{blessing.EnhancedDescription}";
        }
        
        return desc;
    }
    
    public Sprite GetProductIcon()
    {
        // A null icon makes both the tile and the detail panel hide their image with a clear
        // color.
        if (!isDiscovered || blessing.PathSO == null) return null;
        return blessing.PathSO.PathIcon;
    }
    
    /// <summary>
    /// Background rarity is spread out: two stars use the three-star background and three stars the
    /// five-star one, and any other value falls back to one star.
    /// </summary>
    public ItemRarity GetDisplayRarity()
    {
        // 将祝福稀有度转换为ItemRarity（用于显示背景）
        return blessing.rarity switch
        {
            BlsRarity.OneStar => ItemRarity.OneStar,
            BlsRarity.TwoStar => ItemRarity.ThreeStar,
            BlsRarity.ThreeStar => ItemRarity.FiveStar,
            _ => ItemRarity.OneStar
        };
    }
    
    /// <summary>
    /// Star icons keep the blessing's own level, so a two-star blessing shows a three-star
    /// background with a two-star icon.
    /// </summary>
    public ItemRarity GetStarRarity()
    {
        // 返回实际稀有度用于星级图标显示
        return blessing.rarity switch
        {
            BlsRarity.OneStar => ItemRarity.OneStar,
            BlsRarity.TwoStar => ItemRarity.TwoStar,
            BlsRarity.ThreeStar => ItemRarity.ThreeStar,
            _ => ItemRarity.OneStar
        };
    }
    
    /// <summary>
    /// 获取祝福稀有度枚举
    /// </summary>
    public BlsRarity GetBlessingRarity() => blessing.rarity;

    public string GetProductBackstory()
    {
        // An empty backstory makes the detail panel leave out the gray backstory block.
        return ""; // 祝福没有背景故事，返回空字符串
    }
    
    public string GetCategoryTag()
    {
        return blessing.PathSO != null ? blessing.PathSO.PathName : "未知命途";
    }
    
    /// <summary>
    /// Fixed values: no cost, always available, and Purchase always reports failure.
    /// </summary>
    public int GetCost()
    {
        return 0;
    }
    
    public bool IsAvailable()
    {
        return true;
    }
    
    public bool Purchase()
    {
        return false;
    }
}
