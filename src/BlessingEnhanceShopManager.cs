/*
 * Runs the blessing enhancement shop. It keeps one ShopInstanceData per shop ID in a dictionary,
 * and OpenShop rebuilds that instance on every call. The rebuilt list holds one
 * BlessingEnhanceProduct per owned blessing, priced by rarity from AttributeManager, and the
 * instance is then handed to the ShopUIManager on the loaded BlessingEnhanceShop prefab. ResetShop
 * and ResetAllShops drop cached instances, so later calls start from new ones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 祝福强化商店管理器
/// 管理祝福强化商店的生命周期
/// </summary>
public class BlessingEnhanceShopManager : Singleton<BlessingEnhanceShopManager>
{
    // 商店实例缓存
    private Dictionary<string, ShopInstanceData> shopInstances = new Dictionary<string, ShopInstanceData>();
    
    protected override void Awake()
    {
        base.Awake();
    }
    
    /// <summary>
    /// 获取或创建祝福强化商店实例
    /// </summary>
    public ShopInstanceData GetOrCreateShop(string shopID)
    {
        // A new instance created here is not filled with products and keeps isInitialized false
        // until RefreshShop runs on it.
        if (shopInstances.TryGetValue(shopID, out var existingShop))
            return existingShop;
            
        // 创建新的商店实例
        var newShop = new ShopInstanceData
        {
            shopID = shopID,
            isInitialized = false
        };
        
        shopInstances[shopID] = newShop;
        return newShop;
    }
    
    /// <summary>
    /// 刷新商店商品（展示所有已拥有的祝福）
    /// </summary>
    public void RefreshShop(string shopID)
    {
        // RefreshShop creates a missing shop itself, so it can run before GetOrCreateShop;
        // OpenShop depends on this order.
        if (!shopInstances.TryGetValue(shopID, out var shopData))
        {
            shopData = new ShopInstanceData
            {
                shopID = shopID,
                isInitialized = false
            };
            shopInstances[shopID] = shopData;
        }
        
        // Products are rebuilt from scratch on each refresh, so blessings gained or enhanced since
        // the last opening are reflected.
        shopData.products.Clear();
        
        // 获取玩家已拥有的所有祝福
        var playerBlessings = BlessingManager.Instance?.GetPlayerBlessings() ?? new List<BlessingSO>();
        
        // 如果没有祝福，设置提示信息
        if (playerBlessings.Count == 0)
        {
            // With no owned blessings the shop is still marked initialized. It returns here before
            // any products are added or sorted, leaving an empty list with the message set.
            shopData.noItemsTitle = "没有可强化的祝福";
            shopData.noItemsDescription = "你当前没有任何可被强化的祝福。获取祝福后即可在此进行强化。";
            shopData.isInitialized = true;
            return;
        }
        else
        {
            // 有祝福时，清空提示信息
            shopData.noItemsTitle = "";
            shopData.noItemsDescription = "";
        }
        
        // 为每个祝福创建强化商品
        foreach (var blessing in playerBlessings)
        {
            // 根据稀有度获取价格（使用属性系统）
            int baseCost = GetEnhanceCostForRarity(blessing.rarity);
            // Every owned blessing gets a product, whether or not it can be enhanced.
            // BlessingEnhanceProduct.IsAvailable later decides whether it can be bought.
            var product = new BlessingEnhanceProduct(blessing, baseCost);
            shopData.products.Add(product);
        }
        
        // 按稀有度降序排序 (3★ → 2★ → 1★)
        shopData.products = shopData.products
            .OrderByDescending(p => p.GetDisplayRarity())
            .ToList();
        
        shopData.isInitialized = true;
    }
    
    /// <summary>
    /// 根据稀有度获取强化价格
    /// </summary>
    private int GetEnhanceCostForRarity(BlsRarity rarity)
    {
        // Each rarity reads its own attribute name. Any other rarity value falls back to the
        // one-star enhance cost.
        return rarity switch
        {
            BlsRarity.OneStar => AttributeManager.Instance.GetIntAttribute("Shop_OneStarBlessingEnhanceCost"),
            BlsRarity.TwoStar => AttributeManager.Instance.GetIntAttribute("Shop_TwoStarBlessingEnhanceCost"),
            BlsRarity.ThreeStar => AttributeManager.Instance.GetIntAttribute("Shop_ThreeStarBlessingEnhanceCost"),
            _ => AttributeManager.Instance.GetIntAttribute("Shop_OneStarBlessingEnhanceCost")
        };
    }
    
    /// <summary>
    /// 获取商店实例数据
    /// </summary>
    public ShopInstanceData GetShop(string shopID)
    {
        shopInstances.TryGetValue(shopID, out var shopData);
        return shopData;
    }
    
    /// <summary>
    /// 打开祝福强化商店UI
    /// </summary>
    public void OpenShop(string shopID)
    {
        // 每次打开都刷新商品
        RefreshShop(shopID);
        
        // RefreshShop has already stored the instance, so this returns that same refreshed object
        // rather than creating a new one.
        var shopData = GetOrCreateShop(shopID);
        
        // The callback runs once the BlessingEnhanceShop prefab is loaded. If the prefab has no
        // ShopUIManager component, the shop UI is not opened.
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.BlessingEnhanceShop, () => {
            var shopPrefab = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.BlessingEnhanceShop);
            var shopManager = shopPrefab.GetComponent<ShopUIManager>();
            shopManager?.OpenShop(shopData);
        });
    }
    
    /// <summary>
    /// 重置特定祝福强化商店
    /// </summary>
    public void ResetShop(string shopID)
    {
        if (shopInstances.Remove(shopID))
        {
            Debug.Log($"[BlessingEnhanceShopManager] 已重置强化祝福商店: {shopID}");
        }
    }
    
    /// <summary>
    /// 重置所有祝福强化商店
    /// </summary>
    public void ResetAllShops()
    {
        shopInstances.Clear();
        Debug.Log("[BlessingEnhanceShopManager] 已重置所有强化祝福商店");
    }
}
