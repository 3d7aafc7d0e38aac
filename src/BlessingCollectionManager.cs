/*
 * Builds and serves the blessing collection as a singleton, with the same shape as
 * BaseCollectionManager but without inheriting it. RefreshCollection turns every non-null blessing
 * from BlessingManager's paths into a BlessingCollectionProduct, marks it discovered when its name
 * is in the account's discoveredBlessings list, then sorts the list. OpenCollection refreshes,
 * asks for the blessing collection prefab scene to load and, in the load callback, passes the data
 * to the loaded prefab's BlessingCollectionUIManager. The Discover methods write names into the
 * account data, which the next refresh reads.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 祝福图鉴管理器
/// 负责管理祝福图鉴的特定功能
/// </summary>
public class BlessingCollectionManager : Singleton<BlessingCollectionManager>
{
    /// <summary>
    /// Null until InitializeCollection runs; later refreshes reuse this record and replace its
    /// product list.
    /// </summary>
    private CollectionData collectionData;
    
    protected string CollectionID => "BlessingCollection";
    protected string CollectionName => "祝福图鉴";
    protected string CollectionDescription => "记录所有已获得的祝福";
    
    protected override void Awake()
    {
        base.Awake();
    }
    
    /// <summary>
    /// 初始化图鉴
    /// </summary>
    public void InitializeCollection()
    {
        collectionData = new CollectionData
        {
            collectionID = CollectionID,
            collectionName = CollectionName,
            collectionDescription = CollectionDescription,
            isInitialized = false
        };
        
        RefreshCollection();
    }
    
    /// <summary>
    /// 刷新祝福图鉴数据
    /// </summary>
    public void RefreshCollection()
    {
        // With no record yet, InitializeCollection builds one and calls back into this method,
        // which then finds a record and fills it; the return stops a second pass.
        if (collectionData == null)
        {
            InitializeCollection();
            return;
        }
        
        // Clearing first keeps repeated refreshes from duplicating entries.
        collectionData.products.Clear();
        
        // 获取所有祝福的所有等级（只显示一个）
        if (BlessingManager.Instance?.AllPathBlessings == null)
        {
            Debug.LogWarning("[BlessingCollectionManager] 没有祝福集合数据");
            // Marked initialized even with no source data, so GetCollectionData does not rebuild
            // on each call and the screen shows an empty list.
            collectionData.isInitialized = true;
            return;
        }
        
        // 获取所有基础祝福（每个祝福的第一个等级）
        var allBlessingsList = BlessingManager.Instance.AllPathBlessings
            .SelectMany(p => p.Blessings)
            .Where(b => b != null)
            .ToList();
        
        // Missing save data counts as nothing discovered; matching is by BlessingName, so
        // blessings sharing a name share the flag.
        var discoveredBlessingNames = Singleton<SaveSystem>.Instance?.accountData?.discoveredBlessings ?? new List<string>();
        
        // 为每个祝福创建一个图鉴项（只显示第一等级）
        foreach (var blessing in allBlessingsList)
        {
            bool isDiscovered = discoveredBlessingNames.Contains(blessing.BlessingName);
            var product = new BlessingCollectionProduct(blessing, isDiscovered);
            collectionData.products.Add(product);
        }
        
        // 按稀有度排序（稀有度高的在前，同稀有度已发现的在前）
        collectionData.products = collectionData.products
            .OrderByDescending(p => p is BlessingCollectionProduct bp
                ? (int)bp.GetBlessingRarity() * 100 + (bp.IsDiscovered() ? 10 : 0)
                : 0)
            .ToList();
        
        // The sort above orders by the rarity's enum value times 100 plus 10 when discovered,
        // highest first: if two rarities cast to 2 and 1, a discovered 2 scores 210, an
        // undiscovered 2 scores 200 and a discovered 1 scores 110; equal scores keep list order
        // because OrderByDescending is stable.
        collectionData.isInitialized = true;
        
        int total = allBlessingsList.Count;
        // This is the size of the saved name list, used only in the log line.
        int discovered = discoveredBlessingNames.Count;
        Debug.Log($"[BlessingCollectionManager] 图鉴刷新完成 - 已发现: {discovered}/{total}");
    }
    
    /// <summary>
    /// 获取图鉴数据
    /// </summary>
    public CollectionData GetCollectionData()
    {
        if (collectionData == null || !collectionData.isInitialized)
        {
            InitializeCollection();
        }
        return collectionData;
    }
    
    /// <summary>
    /// 打开祝福图鉴界面
    /// </summary>
    [ContextMenu("打开界面")]
    public void OpenCollection()
    {
        RefreshCollection();
        // RefreshCollection has just marked the record initialized, so this returns it without
        // rebuilding; the callback hands this captured record to the UI.
        var collection = GetCollectionData();

        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.BlessingCollection, () =>
        {
            // Runs after the prefab finishes loading.
            var collectionUI = Singleton<PrefabTransitionManager>.Instance.GetLoadedPrefab(PrefabSceneType.BlessingCollection)
                .GetComponent<BlessingCollectionUIManager>();
            if (collectionUI != null)
            {
                collectionUI.OpenCollection(collection);
            }
        });
    }
    
    /// <summary>
    /// 获取已发现数量和总数
    /// </summary>
    public (int discovered, int total) GetCollectionProgress()
    {
        if (collectionData == null)
        {
            InitializeCollection();
        }
        return (collectionData.GetDiscoveredCount(), collectionData.GetTotalCount());
    }
    
    /// <summary>
    /// 获取进度文本
    /// </summary>
    public string GetProgressText()
    {
        if (collectionData == null)
        {
            InitializeCollection();
        }
        return collectionData.GetProgressText();
    }
    
    /// <summary>
    /// 新获取祝福时调用此方法（外部调用）
    /// </summary>
    public void DiscoverBlessing(BlessingSO blessing)
    {
        // Records the name in the account data only; unlike DiscoverBlessings, this method does
        // not call SaveAccountData.
        if (blessing == null || Singleton<SaveSystem>.Instance?.accountData == null) return;
        
        Singleton<SaveSystem>.Instance.accountData.DiscoverBlessing(blessing.BlessingName);
        Debug.Log($"[BlessingCollectionManager] 祝福已添加到图鉴: {blessing.BlessingName}");
    }
    
    /// <summary>
    /// 批量发现祝福（用于初始化）
    /// </summary>
    public void DiscoverBlessings(List<BlessingSO> blessings)
    {
        if (blessings == null || blessings.Count == 0) return;
        if (Singleton<SaveSystem>.Instance?.accountData == null) return;
        
        foreach (var blessing in blessings)
        {
            if (blessing != null)
            {
                Singleton<SaveSystem>.Instance.accountData.DiscoverBlessing(blessing.BlessingName);
            }
        }
        
        // Saves once after the loop rather than per blessing; the logged count includes null
        // entries that were skipped.
        Singleton<SaveSystem>.Instance.SaveAccountData();
        Debug.Log($"[BlessingCollectionManager] 批量添加 {blessings.Count} 个祝福到图鉴");
    }
    
    /// <summary>
    /// 检查祝福是否已发现
    /// </summary>
    public bool IsProductDiscovered(string productID)
    {
        // Without account data every blessing reads as undiscovered.
        if (Singleton<SaveSystem>.Instance?.accountData == null) return false;
        
        return Singleton<SaveSystem>.Instance.accountData.IsBlessingDiscovered(productID);
    }
}
