/*
 * Builds and keeps curio shop stock per shop ID. The first request for an ID stores a new instance
 * and refreshes it. A refresh draws, for each star-rarity rule, as many distinct positive,
 * inactive curios as an attribute asks for and prices each from another attribute. It then orders
 * the stock by rarity and sets the empty-stock text. Opening a shop builds or reuses this data
 * before the shop scene loads, and the loaded UI receives that same instance; resetting drops
 * instances so the next request draws fresh stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 奇物商店刷新规则
/// </summary>
[Serializable]
public class CurioShopRefreshRule
{
    public CurioRarity rarity;

    /// <summary>
    /// Name of the integer attribute giving how many curios of this rarity to offer; it is read on
    /// every refresh, so stock size follows its current value.
    /// </summary>
    public string countAttributeName;

    /// <summary>
    /// Name of the integer attribute giving the base cost applied to every curio drawn under this
    /// rule.
    /// </summary>
    public string costAttributeName;
}

/// <summary>
/// 奇物商店管理器
/// 管理奇物商店的刷新和实例数据
/// </summary>
public class CurioShopManager : Singleton<CurioShopManager>
{
    // 商店实例数据
    private Dictionary<string, ShopInstanceData> shopInstances = new Dictionary<string, ShopInstanceData>();

    // 默认刷新规则
    private List<CurioShopRefreshRule> defaultRefreshRules;

    protected override void Awake()
    {
        base.Awake();
        // RefreshShop loops over these rules, so they must be built here before any shop is
        // refreshed.
        InitializeDefaultRules();
    }

    /// <summary>
    /// 初始化默认刷新规则
    /// </summary>
    private void InitializeDefaultRules()
    {
        defaultRefreshRules = new List<CurioShopRefreshRule>
        {
            new CurioShopRefreshRule
            {
                rarity = CurioRarity.OneStar,
                countAttributeName = "Shop_OneStarCurioCount",
                costAttributeName = "Shop_OneStarCurioCost"
            },
            new CurioShopRefreshRule
            {
                rarity = CurioRarity.TwoStar,
                countAttributeName = "Shop_TwoStarCurioCount",
                costAttributeName = "Shop_TwoStarCurioCost"
            },
            new CurioShopRefreshRule
            {
                rarity = CurioRarity.ThreeStar,
                countAttributeName = "Shop_ThreeStarCurioCount",
                costAttributeName = "Shop_ThreeStarCurioCost"
            },
        };
    }

    /// <summary>
    /// 获取或创建商店实例
    /// </summary>
    public ShopInstanceData GetOrCreateShop(string shopID)
    {
        // An existing instance is returned as is, with no refresh, so its stock stays until
        // RefreshShop or a reset.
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

        // Stored before the first refresh because RefreshShop looks the ID up and only warns and
        // returns when it is missing.
        shopInstances[shopID] = newInstance;

        // 首次刷新
        RefreshShop(shopID);

        return newInstance;
    }

    /// <summary>
    /// 刷新奇物商店
    /// </summary>
    public void RefreshShop(string shopID)
    {
        if (!shopInstances.TryGetValue(shopID, out var instance))
        {
            Debug.LogWarning($"[CurioShopManager] 商店不存在: {shopID}");
            return;
        }

        // 清空旧商品
        instance.products.Clear();

        // 创建商店随机数生成器（使用 SeedManager 系统 ID）
        System.Random random = SeedManager.Instance?.CreateSystemRandom("CurioShop", shopID.GetHashCode())
                               ?? new System.Random(shopID.GetHashCode());

        // 按默认规则刷新每个稀有度
        foreach (var rule in defaultRefreshRules)
        {
            // 获取数量和价格
            int count = AttributeManager.Instance.GetIntAttribute(rule.countAttributeName);
            int baseCost = AttributeManager.Instance.GetIntAttribute(rule.costAttributeName);

            // 从 CurioManager 获取可用奇物
            List<CurioSO> selectedCurios = GenerateRandomCurios(rule.rarity, count, random);

            foreach (var curio in selectedCurios)
            {
                // 创建奇物商品
                var product = new CurioProduct(curio, baseCost);
                instance.products.Add(product);
            }
        }

        // Orders stock by descending curio rarity value, with entries that are not curio products
        // counting as 0. The sort is stable, so curios of equal rarity keep their drawn order, and
        // a new list is assigned to products.
        instance.products = instance.products.OrderByDescending(p => (p as CurioProduct)?.GetCurioRarity() ?? 0).ToList();

        instance.isInitialized = true;

        if (instance != null)
        {
            // Stock is empty when no curio matches any rule or every count attribute is zero or
            // below; the shop then shows this text.
            if (instance.products == null || instance.products.Count == 0)
            {
                // 若空则更改文本
                instance.noItemsTitle = "暂无奇物";
                instance.noItemsDescription = "当前没有可供购买的奇物。可能是您财力雄厚购买了所有奇物，也可能是您已经无法购买奇物了。";
            }
            else
            {
                // 若非空则清除文本（默认值）
                instance.noItemsTitle = "";
                instance.noItemsDescription = "";
            }
        }

        Debug.Log($"[CurioShopManager] 刷新奇物商店: {shopID}，商品数量: {instance.products.Count}");
    }

    /// <summary>
    /// 生成随机奇物
    /// </summary>
    private List<CurioSO> GenerateRandomCurios(CurioRarity rarity, int count, System.Random random)
    {
        List<CurioSO> results = new List<CurioSO>();

        if (CurioManager.Instance == null)
        {
            return results;
        }

        // 从 CurioManager 获取可用奇物
        var availableCurios = CurioManager.Instance.GetAvailableCurios()
            .Where(c => c != null && c.rarity == rarity && c.curioType == CurioType.Positive && !c.IsActive)
            .ToList();

        if (availableCurios.Count == 0)
        {
            return results;
        }

        // Clamps the request to the pool size: with 5 matching curios and a count of 8, only 5 are
        // drawn, and a count of zero or less draws none.
        count = Mathf.Min(count, availableCurios.Count);
        var tempList = new List<CurioSO>(availableCurios);

        // Draws without replacement: each pick is removed, so with 5 candidates and a count of 3
        // the draws come from lists of 5, 4 and 3, and no curio appears twice.
        for (int i = 0; i < count && tempList.Count > 0; i++)
        {
            // The generator is shared by all rules of one refresh; when SeedManager gives none, it
            // is seeded from the shop ID's hash.
            int randomIndex = random.Next(tempList.Count);
            results.Add(tempList[randomIndex]);
            tempList.RemoveAt(randomIndex);
        }

        return results;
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
    /// 打开奇物商店
    /// </summary>
    public void OpenShop(string shopID)
    {
        // The shop data is built, and refreshed on first use, before the scene load starts, so the
        // callback hands the UI an instance that already has stock.
        var shop = GetOrCreateShop(shopID);

        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.CurioShop, () =>
        {
            var shopUI = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.CurioShop);
            var shopUIManager = shopUI.GetComponent<ShopUIManager>();
            shopUIManager?.OpenShop(shop);
        });
    }

    /// <summary>
    /// 重置所有奇物商店实例
    /// </summary>
    public void ResetAllShops()
    {
        shopInstances.Clear();
        Debug.Log("[CurioShopManager] 已重置所有奇物商店");
    }

    /// <summary>
    /// 重置特定奇物商店实例
    /// </summary>
    public void ResetShop(string shopID)
    {
        if (shopInstances.Remove(shopID))
        {
            Debug.Log($"[CurioShopManager] 已重置奇物商店: {shopID}");
        }
    }
}
