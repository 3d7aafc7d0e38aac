/*
 * Offers a curio the player does not hold yet as a shop product paid for with CosmicFragment
 * items. The UI reads the name, description, icon and rarity mappings from the CurioSO. Purchase
 * checks ownership again through CurioManager, takes the discounted price through ItemManager and
 * hands the curio to the player.
 */
using UnityEngine;

/// <summary>
/// 奇物商品实现
/// 将CurioSO转换为可在奇物商店中销售的商品
/// </summary>
public class CurioProduct : IShopProduct
{
    private CurioSO curio;
    private int baseCost;
    
    public CurioProduct(CurioSO curio, int cost)
    {
        this.curio = curio;
        this.baseCost = cost;
    }
    
    /// <summary>
    /// 获取对应的奇物数据
    /// </summary>
    public CurioSO GetCurio()
    {
        return curio;
    }
    
    public string GetProductID()
    {
        return curio.CurioName; // 使用奇物名称作为唯一标识
    }
    
    public string GetProductName()
    {
        return curio.CurioName;
    }
    
    public string GetProductDescription()
    {
        return curio.CurioDescription;
    }
    
    public Sprite GetProductIcon()
    {
        // 使用奇物的图标
        return curio.CurioIcon;
    }
    
    /// <summary>
    /// 获取奇物的稀有度（显示为背景框颜色）
    /// 1★ → 橙色背景，2★ → 彩色背景，3★ → 红色背景
    /// </summary>
    public ItemRarity GetDisplayRarity()
    {
        // Two-star and three-star map to ItemRarity.ThreeStar and FiveStar for the frame, while
        // GetStarRarity keeps the star count. Unknown values fall back to OneStar.
        return curio.rarity switch
        {
            CurioRarity.OneStar => ItemRarity.OneStar,      // 显示为橙色背景
            CurioRarity.TwoStar => ItemRarity.ThreeStar, // 显示为彩色背景
            CurioRarity.ThreeStar => ItemRarity.FiveStar,  // 显示为红色背景
            _ => ItemRarity.OneStar
        };
    }
    
    /// <summary>
    /// 获取奇物的星级稀有度（显示为星星颜色）
    /// 1★ → OneStar，2★ → TwoStar，3★ → ThreeStar
    /// </summary>
    public ItemRarity GetStarRarity()
    {
        return curio.rarity switch
        {
            CurioRarity.OneStar => ItemRarity.OneStar,      // 显示为1个星星
            CurioRarity.TwoStar => ItemRarity.TwoStar,      // 显示为2个星星
            CurioRarity.ThreeStar => ItemRarity.ThreeStar,  // 显示为3个星星
            _ => ItemRarity.OneStar
        };
    }
    
    /// <summary>
    /// 获取奇物的实际星级（用于逻辑判断）
    /// </summary>
    public CurioRarity GetCurioRarity()
    {
        // Returns the raw CurioRarity, unlike the two ItemRarity mappings above.
        return curio.rarity;
    }
    
    public int GetCost()
    {
        // 使用ShopManager应用价格折扣
        return Singleton<ShopManager>.Instance.GetFinalPrice(baseCost);
    }
    
    public bool IsAvailable()
    {
        // 检查奇物是否已经被获取
        if (CurioManager.Instance == null) return false;
        
        // Available only while the player does not hold the curio. Without a CurioManager it is
        // unavailable.
        return !CurioManager.Instance.HasCurio(curio);
    }
    
    /// <summary>
    /// The price is read before the availability check, so ShopManager is consulted even when the
    /// purchase is then refused. That one value is checked, deducted and logged. Any failure,
    /// including a refused deduction, returns false before the curio is given.
    /// </summary>
    public bool Purchase()
    {
        // 获取折扣后价格
        int finalPrice = GetCost();
        
        // 再次检查可购买性
        if (!IsAvailable())
        {
            return false;
        }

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
        if (!ItemManager.Instance.RemoveItem("CosmicFragment", finalPrice))
        {
            return false;
        }
        
        // 转让奇物
        if (CurioManager.Instance != null)
        {
            CurioManager.Instance.AddCurioToPlayer(curio, true); // 商店购买显示动画
        }
        
        Debug.Log($"[CurioProduct] 购买奇物: {curio.CurioName}，花费: {finalPrice}");
        
        // 发布事件
        ShopEventHandler.CallOnItemPurchased(this);
        return true;
    }
}
