/*
 * Builds and serves the curio collection. Every curio from CurioManager's collections becomes a
 * CurioCollectionProduct, flagged as discovered when its name is in the account's discoveredCurios
 * list, and the list is then sorted by rarity and then by discovery. GetCollectionData and the
 * progress getters build the data lazily on first use. OpenCollection rebuilds it before loading
 * the curio collection prefab and handing the data to that prefab's UI. The Discover methods write
 * curio names into the save data, and the next refresh reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 奇物图鉴子管理器
/// 负责奇物图鉴的数据管理和打开
/// </summary>
public class CurioCollectionManager : Singleton<CurioCollectionManager>
{
    private CollectionData collectionData;

    /// <summary>
    /// Fixed metadata that InitializeCollection copies into each new CollectionData.
    /// </summary>
    protected string CollectionID => "CurioCollection";
    protected string CollectionName => "奇物图鉴";
    protected string CollectionDescription => "记录所有已获得的奇物";

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// 初始化图鉴数据
    /// </summary>
    public void InitializeCollection()
    {
        // Each call replaces the whole data object with isInitialized false; the RefreshCollection
        // that follows sets it true on every return path.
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
    /// 刷新图鉴
    /// </summary>
    public void RefreshCollection()
    {
        // With no data yet, InitializeCollection creates it and calls back here; the recursion
        // stops because the field is then non-null.
        if (collectionData == null)
        {
            InitializeCollection();
            return;
        }

        collectionData.products.Clear();

        // 获取所有奇物
        if (CurioManager.Instance?.AllCurioCollections == null)
        {
            Debug.LogWarning($"[CurioCollectionManager] 没有奇物集合数据");
            collectionData.isInitialized = true;
            return;
        }

        // Flattens every curio set into one list and drops null entries.
        List<CurioSO> allCurios = CurioManager.Instance.AllCurioCollections
            .SelectMany(c => c.Curios)
            .Where(c => c != null)
            .ToList();

        // 获取已发现的奇物列表（从SaveSystem）
        List<string> discoveredCurios = SaveSystem.Instance?.accountData?.discoveredCurios ?? new List<string>();

        // 为每个奇物创建产物项
        foreach (CurioSO curio in allCurios)
        {
            // Discovery is matched by CurioName, the same string DiscoverCurio stores and
            // GetProductID returns, so a renamed curio no longer matches what the save recorded.
            bool isDiscovered = discoveredCurios.Contains(curio.CurioName);
            var product = new CurioCollectionProduct(curio, isDiscovered);
            collectionData.products.Add(product);
        }

        // 按稀有度和发现状态排序（已发现的在前，稀有度高的在前）
        collectionData.products = collectionData.products
            .OrderByDescending(p => 
            {
                if (p is CurioCollectionProduct curioProduct)
                {
                    // Rarity is weighted by 100 and discovery by 10, so rarity dominates: with
                    // rarities that cast to 2 and 1, an undiscovered 2 scores 200 and ranks above
                    // a discovered 1 at 110. Within one rarity, discovered curios come first, and
                    // the stable OrderByDescending keeps ties in collection order.
                    return (int)curioProduct.GetCurioRarity() * 100 + (curioProduct.IsDiscovered() ? 10 : 0);
                }
                return 0;
            })
            .ToList();

        collectionData.isInitialized = true;

        int totalCount = allCurios.Count;
        // Counts the names stored in the save list rather than matched products.
        int discoveredCount = discoveredCurios.Count;
        Debug.Log($"[CurioCollectionManager] 图鉴刷新完成 - 已发现: {discoveredCount}/{totalCount}");
    }

    /// <summary>
    /// 获取图鉴数据
    /// </summary>
    public CollectionData GetCollectionData()
    {
        // Rebuilds when the data is missing or its refresh never finished, so callers get a
        // populated object.
        if (collectionData == null || !collectionData.isInitialized)
        {
            InitializeCollection();
        }
        return collectionData;
    }

    /// <summary>
    /// 打开图鉴界面
    /// </summary>
    [ContextMenu("打开界面")]
    public void OpenCollection()
    {
        // Rebuilds first so curios discovered since the last open appear; GetCollectionData then
        // returns that same object without another rebuild.
        RefreshCollection();

        CollectionData data = GetCollectionData();

        // The callback runs once the prefab has loaded, finds its UI manager and passes it the
        // data captured above.
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.CurioCollection, () =>
        {
            CurioCollectionUIManager uiManager = PrefabTransitionManager.Instance
                .GetLoadedPrefab(PrefabSceneType.CurioCollection)
                .GetComponent<CurioCollectionUIManager>();

            if (uiManager != null)
            {
                uiManager.OpenCollection(data);
            }
        });
    }

    /// <summary>
    /// 获取发现进度
    /// </summary>
    public (int discovered, int total) GetCollectionProgress()
    {
        // Only null needs checking, because the field is set solely in InitializeCollection, which
        // refreshes immediately.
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
    /// 将奇物添加到图鉴（公开方法，供外部调用）
    /// </summary>
    /// <param name="curio">要添加到图鉴的奇物</param>
    public void DiscoverCurio(CurioSO curio)
    {
        if (curio == null || SaveSystem.Instance?.accountData == null)
        {
            return;
        }

        // Only the in-memory account data changes here; unlike DiscoverCurios, no SaveAccountData
        // call follows.
        SaveSystem.Instance.accountData.DiscoverCurio(curio.CurioName);
        Debug.Log($"[CurioCollectionManager] 奇物已添加到图鉴: {curio.CurioName}");
    }

    /// <summary>
    /// 批量将奇物添加到图鉴
    /// </summary>
    /// <param name="curios">要添加到图鉴的奇物列表</param>
    public void DiscoverCurios(List<CurioSO> curios)
    {
        if (curios == null || curios.Count == 0)
        {
            return;
        }

        if (SaveSystem.Instance?.accountData == null)
        {
            return;
        }

        foreach (var curio in curios)
        {
            if (curio != null)
            {
                SaveSystem.Instance.accountData.DiscoverCurio(curio.CurioName);
            }
        }

        // Saves once for the whole batch; the logged count includes null entries that were
        // skipped.
        SaveSystem.Instance.SaveAccountData();
        Debug.Log($"[CurioCollectionManager] 批量添加 {curios.Count} 个奇物到图鉴");
    }

    /// <summary>
    /// 根据物品ID获取发现状态
    /// </summary>
    public bool IsProductDiscovered(string productID)
    {
        if (SaveSystem.Instance?.accountData == null)
        {
            return false;
        }

        // productID is the curio name, as returned by CurioCollectionProduct.GetProductID.
        return SaveSystem.Instance.accountData.IsCurioDiscovered(productID);
    }
}
