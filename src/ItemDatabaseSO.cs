/*
 * An item catalogue asset: a serialized list of ItemSO, a RarityConfig, and an ID-to-item
 * dictionary built at runtime. Initialize fills the dictionary once, skipping null entries, empty
 * IDs and repeated IDs, and GetItem and ContainsItem call it on demand. The filter methods and
 * ItemCount read the list directly, so they do not need initialization and can include items the
 * dictionary skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 道具数据库
/// 存储所有道具的配置数据
/// </summary>
[CreateAssetMenu(fileName = "ItemDatabase", menuName = "Item/Item Database")]
public class ItemDatabaseSO : ScriptableObject
{
    // 所有道具列表（只读）
    public List<ItemSO> AllItems=> allItems;

    // 稀有度配置（只读）
    public RarityConfig RarityConfig => rarityConfig;

    [Header("物品列表")]
    [SerializeField]private List<ItemSO> allItems = new List<ItemSO>();

    // 稀有度配置
    [Header("稀有度配置")]
    [SerializeField] private RarityConfig rarityConfig;

    // ID到物品的映射（运行时构建）
    private Dictionary<string, ItemSO> itemDict;

    // 是否已初始化
    private bool isInitialized = false;

    /// <summary>
    /// 初始化数据库
    /// </summary>
    public void Initialize()
    {
        // Builds once; later calls return early, so changes to allItems after that are not picked
        // up.
        if (isInitialized && itemDict != null)
            return;

        if (allItems == null)
            allItems = new List<ItemSO>();

        itemDict = new Dictionary<string, ItemSO>();

        foreach (var item in allItems)
        {
            if (item == null)
                continue;

            if (string.IsNullOrEmpty(item.itemID))
            {
                Debug.LogWarning($"[ItemDatabase] 道具ID为空: {item.name}");
                continue;
            }

            // When two items share an ID, the first in list order is kept and later ones only log
            // a warning.
            if (itemDict.ContainsKey(item.itemID))
            {
                Debug.LogWarning($"[ItemDatabase] 重复的道具ID: {item.itemID}");
                continue;
            }

            itemDict[item.itemID] = item;
        }

        // The flag is set even when no items were valid, so an empty dictionary is not rebuilt on
        // each lookup.
        isInitialized = true;
        Debug.Log($"[ItemDatabase] 已初始化，加载 {itemDict.Count} 个道具");
    }

    /// <summary>
    /// 根据ID获取道具
    /// </summary>
    public ItemSO GetItem(string itemID)
    {
        if (!isInitialized || itemDict == null)
            Initialize();

        // A null itemID makes Dictionary.TryGetValue throw ArgumentNullException rather than
        // return null.
        if (itemDict.TryGetValue(itemID, out ItemSO item))
        {
            return item;
        }

        // An unknown ID logs a warning and returns null, which callers such as ItemCard check for.
        Debug.LogWarning($"[ItemDatabase] 未找到道具: {itemID}");
        return null;
    }

    /// <summary>
    /// 检查是否包含指定道具
    /// </summary>
    public bool ContainsItem(string itemID)
    {
        if (!isInitialized || itemDict == null)
            Initialize();

        return itemDict.ContainsKey(itemID);
    }

    /// <summary>
    /// 根据稀有度筛选道具
    /// </summary>
    public List<ItemSO> GetItemsByRarity(ItemRarity rarity)
    {
        // Each filter builds a new list on every call, in list order, and may include items whose
        // IDs the dictionary rejected.
        return allItems.Where(item => item != null && item.rarity == rarity).ToList();
    }

    /// <summary>
    /// 根据类型筛选道具
    /// </summary>
    public List<ItemSO> GetItemsByType(ItemType type)
    {
        return allItems.Where(item => item != null && item.itemType == type).ToList();
    }

    /// <summary>
    /// 根据存储类型筛选道具
    /// </summary>
    public List<ItemSO> GetItemsByStorageType(ItemStorageType storageType)
    {
        return allItems.Where(item => item != null && item.storageType == storageType).ToList();
    }

    /// <summary>
    /// 获取所有可堆叠的道具
    /// </summary>
    public List<ItemSO> GetStackableItems()
    {
        return allItems.Where(item => item != null && item.isStackable).ToList();
    }

    /// <summary>
    /// 获取所有可使用的道具
    /// </summary>
    public List<ItemSO> GetUsableItems()
    {
        return allItems.Where(item => item != null && item.isUsable).ToList();
    }

    /// <summary>
    /// 获取道具总数
    /// </summary>
    public int ItemCount => allItems.Count(item => item != null);
}
