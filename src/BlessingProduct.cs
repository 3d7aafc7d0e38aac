/*
 * Offers a blessing the player does not own yet as a shop product paid for with CosmicFragment
 * items. BlessingShopManager creates these with a base cost that depends on rarity, and the UI
 * reads display data from the BlessingSO. Purchase checks again that the blessing is still
 * unowned, charges the discounted price and gives the blessing to the player through
 * BlessingManager.
 */
using UnityEngine;

/// <summary>
/// 祝福商品实现
/// 将BlessingSO转换为可在商店中销售的商品
/// </summary>
public class BlessingProduct : IShopProduct
{
    private BlessingSO blessing;
    private int baseCost;
    
    public BlessingProduct(BlessingSO blessing, int cost)
    {
        this.blessing = blessing;
        this.baseCost = cost;
    }
    
    /// <summary>
    /// 获取对应的祝福数据
    /// </summary>
    public BlessingSO GetBlessing()
    {
        return blessing;
    }
    
    public string GetProductID()
    {
        return blessing.BlessingName; // 使用祝福名称作为唯一标识
    }
    
    public string GetProductName()
    {
        return blessing.BlessingName;
    }
    
    public string GetProductDescription()
    {
        return blessing.BlessingDescription;
    }
    
    public Sprite GetProductIcon()
    {
        // 使用祝福的圆路径图标
        return blessing.PathSO?.PathIcon;
    }
    
    /// <summary>
    /// 获取祝福的稀有度（显示为背景框颜色）
    /// 1★ → 橙色背景，2★ → 彩色背景，3★ → 红色背景
    /// </summary>
    public ItemRarity GetDisplayRarity()
    {
        // The frame rarity maps two-star to ThreeStar and three-star to FiveStar, while
        // GetStarRarity keeps the star count one to one. Unknown values map to OneStar.
        return blessing.rarity switch
        {
            BlsRarity.OneStar => ItemRarity.OneStar,      // 显示为橙色背景
            BlsRarity.TwoStar => ItemRarity.ThreeStar, // 显示为彩色背景
            BlsRarity.ThreeStar => ItemRarity.FiveStar,  // 显示为红色背景
            _ => ItemRarity.OneStar
        };
    }
    
    /// <summary>
    /// 获取祝福的星级稀有度（显示为星星颜色）
    /// 1★ → OneStar，2★ → TwoStar，3★ → ThreeStar
    /// </summary>
    public ItemRarity GetStarRarity()
    {
        return blessing.rarity switch
        {
            BlsRarity.OneStar => ItemRarity.OneStar,      // 显示为1个星星
            BlsRarity.TwoStar => ItemRarity.TwoStar,      // 显示为2个星星
            BlsRarity.ThreeStar => ItemRarity.ThreeStar,  // 显示为3个星星
            _ => ItemRarity.OneStar
        };
    }
    
    /// <summary>
    /// 获取祝福的实际星级（用于逻辑判断）
    /// </summary>
    public BlsRarity GetBlessingRarity()
    {
        // BlessingShopManager sorts its products by this value cast to int, largest first.
        return blessing.rarity;
    }
    
    /// <summary>
    /// The discount is applied at call time, so the shown price follows ShopManager's current
    /// discount while baseCost stays as constructed.
    /// </summary>
    public int GetCost()
    {
        // 使用ShopManager应用价格折扣
        return Singleton<ShopManager>.Instance.GetFinalPrice(baseCost);
    }
    
    public bool IsAvailable()
    {
        // 检查祝福是否已经被拥有
        if (BlessingManager.Instance == null) return false;
        
        var playerBlessings = BlessingManager.Instance.GetPlayerBlessings();
        // Available only while the player does not own the blessing, so the product turns
        // unavailable once bought. Without a BlessingManager it is unavailable.
        return !playerBlessings.Contains(blessing);
    }
    
    /// <summary>
    /// The price is read once after the availability check, and that one amount is checked,
    /// deducted and logged. A missing ItemManager or too few fragments returns false before
    /// anything is taken.
    /// </summary>
    public bool Purchase()
    {
        // 再次检查可购买性
        if (!IsAvailable())
        {
            return false;
        }
        
        // 获取折扣后价格
        int finalPrice = GetCost();
        
        // 检查游戏系统
        if (ItemManager.Instance == null)
        {
            return false;
        }
        
        // 检查玩家是否有足够的宇宙碎片（使用折扣后价格）
        if (!ItemManager.Instance.HasItem("CosmicFragment", finalPrice))
        {
            return false;
        }
        
        // 扣除货币（使用折扣后价格）
        ItemManager.Instance.RemoveItem("CosmicFragment", finalPrice);
        
        // 转让祝福
        if (BlessingManager.Instance != null)
        {
            // 使用带粒子动画的方法
            BlessingManager.Instance.AddBlessingToPlayer(blessing, true);
        }
        
        // 发布事件
        ShopEventHandler.CallOnItemPurchased(this);
        
        Debug.Log($"[BlessingProduct] 购买成功: {blessing.BlessingName}，花费: {finalPrice}");
        return true;
    }
}
