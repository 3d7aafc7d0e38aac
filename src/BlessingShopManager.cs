/*
 * Stocks the regular blessing shop, keeping one cached ShopInstanceData per shop ID. A new
 * instance is filled at once by RefreshShop, which goes through each BlessingShopRefreshRule built
 * in Awake, reads the count and cost attributes, and picks that many unowned blessings of the
 * rule's rarity with a seeded random. A cached instance is returned unchanged, so its stock stays
 * the same across OpenShop calls until ResetShop or ResetAllShops removes it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 祝福商店管理器
/// 管理祝福商店的生命周期
/// </summary>
public class BlessingShopManager : Singleton<BlessingShopManager>
{
    // 商店实例缓存
    private Dictionary<string, ShopInstanceData> shopInstances = new Dictionary<string, ShopInstanceData>();
    
    // 默认商店配置
    private ShopConfig blessingConfig;
    
    protected override void Awake()
    {
        base.Awake();
        InitializeDefaultConfig();
    }
    
    /// <summary>
    /// 初始化默认商店配置
    /// </summary>
    private void InitializeDefaultConfig()
    {
        // There is one rule per rarity. The rules store only attribute names, and the values are
        // read on each refresh, so attribute changes affect the next stock.
        blessingConfig = new ShopConfig
        {
            shopID = "BlessingShop_Default",
            shopName = "祝福商店",
            shopCategory = ShopCategory.Blessing,
            currencyItemID = "CosmicFragment",
            
            // 使用属性系统控制刷新规则
            refreshRules = new List<BlessingShopRefreshRule>
            {
                new BlessingShopRefreshRule(BlsRarity.OneStar, "Shop_OneStarBlessingCount", "Shop_OneStarBlessingCost"),
                new BlessingShopRefreshRule(BlsRarity.TwoStar, "Shop_TwoStarBlessingCount", "Shop_TwoStarBlessingCost"), 
                new BlessingShopRefreshRule(BlsRarity.ThreeStar, "Shop_ThreeStarBlessingCount", "Shop_ThreeStarBlessingCost")
            }
        };
    }
    
    /// <summary>
    /// 获取或创建祝福商店实例
    /// </summary>
    public ShopInstanceData GetOrCreateShop(string shopID)
    {
        if (shopInstances.TryGetValue(shopID, out var existingShop))
            return existingShop;
            
        // 创建新的商店实例
        var newShop = new ShopInstanceData
        {
            shopID = shopID,
            isInitialized = false
        };
        
        // The instance is stored before RefreshShop runs, because RefreshShop warns and returns
        // for any ID not yet in the dictionary.
        shopInstances[shopID] = newShop;
        
        // 立即生成商品
        RefreshShop(shopID);
        
        return newShop;
    }
    
    /// <summary>
    /// 刷新商店商品（使用属性系统控制数量和价格）
    /// </summary>
    public void RefreshShop(string shopID)
    {
        if (!shopInstances.TryGetValue(shopID, out var shopData))
        {
            Debug.LogWarning($"[BlessingShopManager] 商店不存在: {shopID}");
            return;
        }
        
        // 清空现有商品
        shopData.products.Clear();
        
        // 使用种子管理器创建确定性随机
        var random = SeedManager.Instance?.CreateSystemRandom("BlessingShop", shopID.GetHashCode()) ?? new System.Random(shopID.GetHashCode());
        
        // 按规则生成商品（数量和价格从属性系统获取）
        foreach (var rule in blessingConfig.refreshRules)
        {
            // 从属性系统获取动态数值
            int quantity = AttributeManager.Instance.GetIntAttribute(rule.countAttributeName);
            // Count and cost are read from attributes for each rule. A single Random serves all
            // the rules in order; it is seeded from the shop ID's hash through SeedManager, or is
            // a plain System.Random when there is no SeedManager. As a result, the picks for later
            // rarities depend on the draws made before them.
            int cost = AttributeManager.Instance.GetIntAttribute(rule.costAttributeName);
            
            // 生成指定稀有度的随机祝福
            var blessings = GenerateRandomBlessings(rule.blessingRarity, quantity, random);
            
            foreach (var blessing in blessings)
            {
                // Every blessing produced by one rule gets that rule's cost attribute value as its
                // base cost.
                var product = new BlessingProduct(blessing, cost);
                shopData.products.Add(product);
            }
        }
        
        // 按稀有度降序排序：3星 → 2星 → 1星
        shopData.products = shopData.products
            .OrderByDescending(p => 
            {
                // Entries that are not BlessingProduct get key 0; the others use their BlsRarity
                // cast to int, and OrderByDescending puts larger keys first.
                if (!(p is BlessingProduct blessingProduct)) return 0;
                return (int)blessingProduct.GetBlessingRarity();
            })
            .ToList();
        
        shopData.isInitialized = true;
        
        // 如果商店为空，设置友好的提示信息
        if (shopData != null)
        {
            // The empty message appears when no rule produced a blessing, for example when every
            // candidate of each rarity is owned or every count attribute is 0.
            if (shopData.products == null || shopData.products.Count == 0)
            {
                shopData.noItemsTitle = "暂无祝福";
                shopData.noItemsDescription = "你当前没有可购买的祝福。您是不是遇到「马蹄金·其一」了？";
            }
            else
            {
                // 商店有商品时，清空提示信息
                shopData.noItemsTitle = "";
                shopData.noItemsDescription = "";
            }
        }
        
        Debug.Log($"[BlessingShopManager] 刷新祝福商店: {shopID}，商品数量: {shopData.products.Count}");
    }
    
    /// <summary>
    /// 生成指定稀有度的随机祝福
    /// </summary>
    private List<BlessingSO> GenerateRandomBlessings(BlsRarity rarity, int count, System.Random random)
    {
        var result = new List<BlessingSO>();
        
        // Without a BlessingManager no blessings are offered. Otherwise the candidates are the
        // non-null blessings of this rarity that the player does not own.
        if (BlessingManager.Instance == null)
        {
            return result;
        }
        
        // 获取指定稀有度的可用祝福（未拥有的）
        var availableBlessings = BlessingManager.Instance.GetAvailableBlessings(rarity)
            .Where(b => b != null && !BlessingManager.Instance.HasBlessing(b))
            .ToList();
        
        // With no candidates an empty list is returned. Otherwise count is capped at the number of
        // candidates, so 5 requested from 3 candidates yields 3.
        if (availableBlessings.Count == 0)
        {
            return result;
        }
        
        // 确保不超过可用数量
        count = Mathf.Min(count, availableBlessings.Count);
        
        // 随机选择指定数量的祝福（使用传入的确定性Random）
        var shuffled = new List<BlessingSO>(availableBlessings);
        // Picks without replacement: each chosen entry is removed from the copy, so results are
        // distinct. A count of 0 or below yields an empty list.
        for (int i = 0; i < count && shuffled.Count > 0; i++)
        {
            int randomIndex = random.Next(shuffled.Count);
            result.Add(shuffled[randomIndex]);
            shuffled.RemoveAt(randomIndex);
        }
        
        return result;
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
    /// 打开祝福商店UI（通过PrefabTransitionManager）
    /// </summary>
    public void OpenShop(string shopID)
    {
        // A cached shop is reused without being refreshed. The UI callback runs once the
        // BlessingShop prefab is loaded.
        var shopData = GetOrCreateShop(shopID);
        
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.BlessingShop, () => {
            var shopPrefab = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.BlessingShop);
            var shopManager = shopPrefab.GetComponent<ShopUIManager>();
            shopManager?.OpenShop(shopData);
        });
    }
    
    /// <summary>
    /// 重置所有祝福商店（用于调试或游戏重置）
    /// </summary>
    public void ResetAllShops()
    {
        shopInstances.Clear();
        Debug.Log("[BlessingShopManager] 已重置所有祝福商店");
    }
    
    /// <summary>
    /// 重置特定商店实例
    /// </summary>
    public void ResetShop(string shopID)
    {
        if (shopInstances.Remove(shopID))
        {
            Debug.Log($"[BlessingShopManager] 已重置祝福商店: {shopID}");
        }
    }
}
