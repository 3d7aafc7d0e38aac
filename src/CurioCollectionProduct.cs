/*
 * Wraps one CurioSO and its discovered flag as an ICollectionProduct for the collection UI. While
 * undiscovered, the name, description, icon and backstory are hidden behind placeholders, but
 * rarity and category are still exposed. There is no purchase path.
 */
using UnityEngine;

/// <summary>
/// 奇物图鉴物品实现
/// </summary>
public class CurioCollectionProduct : ICollectionProduct
{
    private CurioSO curio;
    private bool isDiscovered;

    public CurioCollectionProduct(CurioSO curio, bool isDiscovered)
    {
        this.curio = curio;
        this.isDiscovered = isDiscovered;
    }

    public CurioSO GetCurio() => curio;
    public bool IsDiscovered() => isDiscovered;

    public string GetProductID()
    {
        // Returns the real name even when undiscovered, because this is the key matched against
        // the save data.
        return curio.CurioName;
    }

    public string GetProductName()
    {
        if (!isDiscovered)
        {
            return "???";
        }
        return curio.CurioName;
    }

    public string GetProductDescription()
    {
        if (!isDiscovered)
        {
            return "尚未获得此奇物";
        }
        return curio.CurioDescription;
    }

    public Sprite GetProductIcon()
    {
        if (!isDiscovered)
        {
            return null;
        }
        return curio.CurioIcon;
    }

    public ItemRarity GetDisplayRarity()
    {
        // Spreads the three curio tiers over item tiers one, three and five, while GetStarRarity
        // maps them one to one; unknown values fall back to OneStar.
        return curio.rarity switch
        {
            CurioRarity.OneStar => ItemRarity.OneStar,
            CurioRarity.TwoStar => ItemRarity.ThreeStar,
            CurioRarity.ThreeStar => ItemRarity.FiveStar,
            _ => ItemRarity.OneStar,
        };
    }

    public ItemRarity GetStarRarity()
    {
        return curio.rarity switch
        {
            CurioRarity.OneStar => ItemRarity.OneStar,
            CurioRarity.TwoStar => ItemRarity.TwoStar,
            CurioRarity.ThreeStar => ItemRarity.ThreeStar,
            _ => ItemRarity.OneStar,
        };
    }

    public CurioRarity GetCurioRarity()
    {
        return curio.rarity;
    }

    public string GetProductBackstory()
    {
        if (!isDiscovered)
        {
            return "";
        }
        return curio.BackstoryDescription;
    }

    public string GetCategoryTag()
    {
        // Every type other than Positive is labelled as a negative curio.
        if (curio.curioType != CurioType.Positive)
        {
            return "负面奇物";
        }
        else
        {
            return "正面奇物";
        }
        
        
    }

    public int GetCost()
    {
        // 奇物图鉴不显示购买信息
        return 0;
    }

    public bool IsAvailable()
    {
        // 奇物图鉴中所有项都可见
        return true;
    }

    public bool Purchase()
    {
        // 奇物图鉴不支持购买
        return false;
    }
}
