/*
 * Keeps general shop instances keyed by shop ID; each is created and refreshed on its first
 * request and returned unchanged afterward. A refresh empties the product list, sets the
 * empty-shop title and text, and marks the instance initialized. Opening a shop only makes sure
 * that instance exists. Resetting removes instances so the next request starts over, and
 * GetFinalPrice scales a base price by a percentage attribute.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopManager : Singleton<ShopManager>
{
    // 商店配置
    private ShopConfig defaultConfig;

    // 商店实例数据
    private Dictionary<string, ShopInstanceData> shopInstances = new Dictionary<string, ShopInstanceData>();

    protected override void Awake()
    {
        base.Awake();
        InitializeDefaultConfig();
    }

    /// <summary>
    /// 初始化默认配置
    /// </summary>
    private void InitializeDefaultConfig()
    {
        defaultConfig = new ShopConfig
        {
            shopID = "DefaultGenericShop",
            shopName = "通用商店",
            shopCategory = ShopCategory.Normal,
            currencyItemID = "CosmicFragment",
            refreshRules = new List<BlessingShopRefreshRule>()
        };
    }

    /// <summary>
    /// 获取或创建商店实例
    /// </summary>
    public ShopInstanceData GetOrCreateShop(string shopID)
    {
        // Existing instances are returned unchanged; only the first request triggers a refresh.
        if (shopInstances.TryGetValue(shopID, out var instance))
        {
            return instance;
        }

        // 创建新商店实例
        var newInstance = new ShopInstanceData
        {
            shopID = shopID,
            isInitialized = false
        };

        // Stored before RefreshShop so the refresh finds and fills this same object; otherwise
        // RefreshShop would create and store a separate one.
        shopInstances[shopID] = newInstance;

        // 首次刷新
        RefreshShop(shopID);

        return newInstance;
    }

    /// <summary>
    /// 刷新商店
    /// </summary>
    public void RefreshShop(string shopID)
    {
        // A refresh of an unknown ID creates and stores the instance itself rather than failing.
        if (!shopInstances.TryGetValue(shopID, out var instance))
        {
            instance = new ShopInstanceData { shopID = shopID, isInitialized = false };
            shopInstances[shopID] = instance;
        }

        // 清空旧商品
        instance.products.Clear();

        if (instance.products.Count == 0)
        {
            // 若空则更改文本
            instance.noItemsTitle = "暂无商品";
            instance.noItemsDescription = "当前没有可供出售的商品。";
        }
        else
        {
            // 若非空则清除文本（默认值）
            instance.noItemsTitle = "";
            instance.noItemsDescription = "";
        }

        instance.isInitialized = true;
    }

    /// <summary>
    /// 获取商店实例
    /// </summary>
    public ShopInstanceData GetShop(string shopID)
    {
        shopInstances.TryGetValue(shopID, out var instance);
        return instance;
    }

    /// <summary>
    /// 打开商店
    /// </summary>
    public void OpenShop(string shopID)
    {
        // 确保商店数据已初始化
        GetOrCreateShop(shopID);
    }

    /// <summary>
    /// 重置所有商店实例
    /// </summary>
    public void ResetAllShops()
    {
        shopInstances.Clear();
        Debug.Log("[ShopManager] 已重置所有通用商店");
    }

    /// <summary>
    /// 重置特定商店实例
    /// </summary>
    public void ResetShop(string shopID)
    {
        if (shopInstances.Remove(shopID))
        {
            Debug.Log($"[ShopManager] 已重置商店: {shopID}");
        }
    }

    /// <summary>
    /// ShopPriceMultiplier is read as a percentage: a base of 10 with 75 gives 10 × 0.75 = 7.5,
    /// floored to 7, and results below zero are clamped to 0.
    /// </summary>
    public int GetFinalPrice(int basePrice)
    {
        float priceMultiplier = AttributeManager.Instance.GetFloatAttribute("ShopPriceMultiplier");
        return Mathf.Max(0, Mathf.FloorToInt(basePrice * (priceMultiplier / 100.0f)));
    }
}
