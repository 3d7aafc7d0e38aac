/*
 * Builds and serves the plant collection from PlantManager's plant database, marking every plant
 * as discovered and ordering the plants by numeric ID. Like the other collection managers, it
 * builds data lazily through GetCollectionData and the progress getters. OpenCollection rebuilds
 * before loading the plant collection prefab and handing the data to its UI. It also sets an
 * empty-state title and description, which the other managers leave unset.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// 植物图鉴子管理器
/// 负责植物图鉴的数据管理和打开
/// </summary>
public class PlantCollectionManager : Singleton<PlantCollectionManager>
{
    private CollectionData collectionData;

    protected string CollectionID => "PlantCollection";
    protected string CollectionName => "植物图鉴";
    protected string CollectionDescription => "记录所有已收集的植物信息";

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// 初始化图鉴数据
    /// </summary>
    public void InitializeCollection()
    {
        // Each call replaces the data object; RefreshCollection then sets isInitialized on every
        // return path.
        collectionData = new CollectionData
        {
            collectionID = CollectionID,
            collectionName = CollectionName,
            collectionDescription = CollectionDescription,
            noItemsTitle = "暂无植物",
            noItemsDescription = "尚未收集任何植物",
            isInitialized = false
        };

        RefreshCollection();
    }

    /// <summary>
    /// 刷新图鉴
    /// </summary>
    public void RefreshCollection()
    {
        if (collectionData == null)
        {
            // With no data yet, InitializeCollection creates it and calls back here; the recursion
            // stops because the field is then non-null.
            InitializeCollection();
            return;
        }

        collectionData.products.Clear();

        // 从PlantManager获取植物数据库
        PlantDatabase plantDatabase = PlantManager.Instance?.plantDatabase;
        // A missing manager, database or plant list still marks the data initialized, leaving an
        // empty collection.
        if (plantDatabase == null || plantDatabase.plants == null)
        {
            Debug.LogWarning($"[PlantCollectionManager] 没有植物数据库");
            collectionData.isInitialized = true;
            return;
        }

        // 为每个植物创建图鉴项（目前都标记为已发现）
        foreach (PlantSO plant in plantDatabase.plants)
        {
            if (plant == null) continue;

            // The discovered flag is fixed at true, so no save data is consulted.
            var product = new PlantCollectionProduct(plant, true);
            collectionData.products.Add(product);
        }

        // 按编号排序
        collectionData.products = collectionData.products
            .OrderBy(p => int.TryParse(p.GetProductID(), out int id) ? id : int.MaxValue)
            .ToList();

        // The sort above orders IDs as numbers, so 3 precedes 12, which a string order would
        // reverse; IDs that fail to parse get int.MaxValue and stay last in their original order.
        collectionData.isInitialized = true;

        Debug.Log($"[PlantCollectionManager] 图鉴刷新完成，共 {collectionData.GetTotalCount()} 株植物");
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
    /// 获取收集进度
    /// </summary>
    public (int collected, int total) GetCollectionProgress()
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
    /// 打开图鉴界面
    /// </summary>
    [ContextMenu("打开界面")]
    public void OpenCollection()
    {
        // Rebuilds first; GetCollectionData then returns that same object without another rebuild.
        RefreshCollection();

        CollectionData data = GetCollectionData();

        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.PlantCollection, () =>
        {
            PlantCollectionUIManager uiManager = PrefabTransitionManager.Instance
                .GetLoadedPrefab(PrefabSceneType.PlantCollection)
                .GetComponent<PlantCollectionUIManager>();

            if (uiManager != null)
            {
                uiManager.OpenCollection(data);
            }
            else
            {
                // A missing UI component is logged here, which the curio and event managers do not
                // do.
                Debug.LogWarning($"[PlantCollectionManager] 未找到 PlantCollectionUIManager 组件");
            }
        });
    }
}
