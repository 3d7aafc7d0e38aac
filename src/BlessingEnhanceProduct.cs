/*
 * Offers each blessing the player already owns as a shop product that, when bought with
 * CosmicFragment items, upgrades the blessing to its enhanced version. BlessingEnhanceShopManager
 * creates one per owned blessing and the UI reads its display data. Purchase checks again that the
 * blessing can be enhanced, charges the discounted price through ItemManager and asks
 * BlessingManager to enhance it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 祝福强化商品实现
/// 将已拥有的祝福转换为强化商品，购买后升级为强化版本
/// </summary>
public class BlessingEnhanceProduct : IShopProduct
{
    private BlessingSO blessing;
    private int baseCost;
    
    public BlessingEnhanceProduct(BlessingSO blessing, int cost)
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
        // The suffix keeps this ID apart from BlessingProduct's ID for the same blessing, which is
        // the bare name.
        return blessing.BlessingName + "_Enhance"; // 标识为强化版本
    }
    
    public string GetProductName()
    {
        return blessing.BlessingName;
    }
    
    public string GetProductDescription()
    {
        // 显示强化前后的对比
        string originalDesc = blessing.BlessingDescription;
        // A blessing that cannot be enhanced shows fixed text in the after half instead of an
        // enhanced description.
        string enhancedDesc = blessing.CanBeEnhanced ? blessing.EnhancedDescription : "不可强化";
        return $"<b>【强化前】</b>\n{originalDesc}\n\n<b>【强化后】</b>\n{enhancedDesc}";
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
        // Two-star and three-star map to ItemRarity.ThreeStar and FiveStar, so the frame rarity
        // differs from the star count that GetStarRarity gives. Any unknown value falls back to
        // OneStar.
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
    
    public int GetCost()
    {
        // 使用ShopManager应用价格折扣
        return Singleton<ShopManager>.Instance.GetFinalPrice(baseCost);
    }
    
    /// <summary>
    /// True only while the player owns the blessing, it can be enhanced and it is not yet enhanced.
    /// Without a BlessingManager it is false.
    /// </summary>
    public bool IsAvailable()
    {
        // 检查祝福是否已被拥有且可强化
        if (BlessingManager.Instance == null) return false;
        
        var playerBlessings = BlessingManager.Instance.GetPlayerBlessings();
        return playerBlessings.Contains(blessing) && blessing.CanBeEnhanced && !blessing.IsEnhanced;
    }
    
    /// <summary>
    /// The steps run in order: availability, price, currency check, deduction, enhancement, event.
    /// Every failure up to and including a refused deduction returns false before the blessing is
    /// enhanced. The price is read once, so the check, the deduction and the log all use the same
    /// amount.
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
        
        // 强化祝福
        if (BlessingManager.Instance != null)
        {
            // 直接强化祝福，不触发拥有事件（因为祝福本来就被拥有）
            BlessingManager.Instance.EnhanceBlessingsForPlayer(
                new List<BlessingSO> { blessing }, 
                BlessingEffectEvent.EffectMode.Unified
            );
        }
        
        // 发布事件
        ShopEventHandler.CallOnItemPurchased(this);
        
        Debug.Log($"[BlessingEnhanceProduct] 强化祝福: {blessing.BlessingName}，花费: {finalPrice}");
        return true;
    }
}
