/*
 * Owns the item database and the player's inventory, which is split into an account list and a
 * session list; each item's storage type, or an explicit override, picks the list. Add, remove,
 * set, clear and sort all edit those lists in place. Each then broadcasts through ItemEventHandler
 * and writes the whole inventory to the current save slot right after the change. The database is
 * initialized in Awake and the saved inventory is loaded once in Start, and until then the
 * inventory is an empty placeholder. Gain and loss popups are queued through EventQueueManager
 * rather than shown here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 道具管理器
/// 负责道具数据管理、道具经济系统
/// </summary>
public class ItemManager : Singleton<ItemManager>
{
    [Header("配置")]
    [SerializeField] private ItemDatabaseSO itemDatabase;

    /// <summary>
    /// Replaced wholesale by LoadInventory, so edits made before loading are discarded at that
    /// point.
    /// </summary>
    private ItemInventoryData inventoryData = new ItemInventoryData();
    /// <summary>
    /// Makes LoadInventory a one-shot, and later calls return without reloading.
    /// </summary>
    private bool isInventoryLoaded = false;

    protected override void Awake()
    {
        base.Awake();
        // Done in Awake so that item lookups made during Start already work.
        InitializeItemDatabase();
    }

    /// <summary>
    /// 初始化道具数据库
    /// </summary>
    private void InitializeItemDatabase()
    {
        if (itemDatabase == null)
        {
            Debug.LogError("[ItemManager] ItemDatabase 未配置！");
            return;
        }

        itemDatabase.Initialize();
        Debug.Log($"[ItemManager] 道具数据库已初始化，共 {itemDatabase.ItemCount} 个道具");
    }

    private void Start()
    {
        LoadInventory();
    }


    /// <summary>
    /// 获取道具数据
    /// </summary>
    public ItemSO GetItemData(string itemID)
    {
        if (itemDatabase == null)
        {
            Debug.LogError("[ItemManager] ItemDatabase 未配置！");
            return null;
        }
        // Callers treat a null result as an unknown item and bail out.
        return itemDatabase.GetItem(itemID);
    }

    /// <summary>
    /// 获取稀有度配置
    /// </summary>
    public RarityConfig GetRarityConfig()
    {
        return itemDatabase?.RarityConfig;
    }

    /// <summary>
    /// 获取所有道具数据
    /// </summary>
    public List<ItemSO> GetAllItemData()
    {
        return itemDatabase?.AllItems;
    }

    public ItemDatabaseSO GetItemDatabase()
    {
        return itemDatabase;
    }

    #region 道具经济系统

    /// <summary>
    /// 添加道具（增加库存）
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="count">数量</param>
    /// <param name="showAnimation">是否显示获得动画</param>
    /// <returns>是否成功</returns>
    public bool AddItem(string itemID, int count = 1, bool showAnimation = false, ItemStorageType? storageTypeOverride = null)
    {
        if (count <= 0)
            return false;

        var itemData = GetItemData(itemID);
        if (itemData == null)
        {
            return false;
        }
        // The override wins over the item's configured storage type, which lets SetItemCount keep
        // add and remove on the list it counted.
        ItemStorageType storageType = storageTypeOverride ?? itemData.storageType;
        var list = inventoryData.GetItemList(storageType);
        // Fragment gains are scaled by a percentage attribute and floored, e.g. 10 at 150 gives 15
        // and 3 at 50 gives 1. The scaled count is what gets stacked and what the event and popup
        // report.
        if (itemID == "CosmicFragment" && AttributeManager.Instance != null)
        {
            var multiplier = AttributeManager.Instance.GetFloatAttribute("GlobalFragmentGainMultiplier");
            count = Mathf.FloorToInt(count * (multiplier / 100f));
        }
        int remainingCount = count;
        // Existing non-full stacks of this ID are topped up first, in list order. For example,
        // with max 99 and one stack at 90, adding 25 fills it to 99 and leaves 16 for a new stack
        // below.
        if (itemData.isStackable)
        {
            foreach (var item in list)
            {
                if (item.ItemID == itemID && !item.IsStackFull())
                {
                    remainingCount = item.TryStack(remainingCount);
                    if (remainingCount <= 0)
                    {
                        // Exits early once everything fit into existing stacks, doing the same
                        // event, save and popup as the end of the method.
                        ItemEventHandler.CallItemAdded(itemID, count, storageType);
                        SaveInventory();
                        if (showAnimation)
                        {
                            TriggerItemEffectAnimation(itemID, count);
                        }
                        return true;
                    }
                }
            }
        }
        while (remainingCount > 0)
        {
            // New stacks hold up to maxStackCount each, or one per instance for non-stackable
            // items, e.g. 250 of a max-99 item becomes 99, 99 and 52.
            int pushNumber = itemData.isStackable ? Mathf.Min(remainingCount, itemData.maxStackCount) : 1;
            var itemInstance = new ItemInstance(itemID, pushNumber);
            list.Add(itemInstance);
            remainingCount -= pushNumber;
        }
        ItemEventHandler.CallItemAdded(itemID, count, storageType);
        SaveInventory();
        if (showAnimation)
        {
            TriggerItemEffectAnimation(itemID, count);
        }
        return true;
    }
    
    /// <summary>
    /// 触发道具获得动画（通过队列确保顺序）
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="count">道具数量</param>
    /// <param name="isLoss">是否为失去效果</param>
    private void TriggerItemEffectAnimation(string itemID, int count, bool isLoss = false)
    {
        // Without a queue this only logs, and the inventory change already made still stands.
        if (EventQueueManager.Instance == null)
        {
            Debug.LogWarning("[ItemManager] EventQueueManager未初始化，无法触发获得动画");
            return;
        }

        var itemEffectEvent = new ItemEffectEvent(itemID, count, isLoss);

        EventQueueManager.Instance.EnqueueEvent(itemEffectEvent);
        Debug.Log($"[ItemManager] 已触发物品效果动画: {itemID} x{count} ({(isLoss ? "失去" : "获得")})");
    }

    /// <summary>
    /// 批量添加道具
    /// </summary>
    /// <param name="items">道具字典（itemID -> count）</param>
    /// <param name="showAnimation">是否显示获得动画</param>
    public void AddItemsBatch(Dictionary<string, int> items, bool showAnimation = false)
    {
        foreach (var kvp in items)
        {
            // Each entry goes through AddItem on its own with the item's default storage type, and
            // a failed entry does not stop the rest.
            AddItem(kvp.Key, kvp.Value, showAnimation);
        }
    }

    /// <summary>
    /// 移除道具（扣除库存）
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="count">数量</param>
    /// <param name="showAnimation">是否显示失去动画</param>
    /// <returns>是否成功</returns>
    public bool RemoveItem(string itemID, int count = 1, bool showAnimation = false, ItemStorageType? storageTypeOverride = null)
    {
        if (count <= 0)
            return false;

        var itemData = GetItemData(itemID);
        if (itemData == null)
            return false;
        ItemStorageType storageType = storageTypeOverride ?? itemData.storageType;
        var currentCount = GetItemCount(itemID, storageType);
        if (currentCount < count)
        {
            Debug.Log($"[ItemManager] 道具数量不足: {itemID}");
        }

        var list = inventoryData.GetItemList(storageType);
        int remainingCount = count;
        // Walks backwards so RemoveAt does not shift stacks still to be visited, and so the newest
        // stacks are drained first. For example, with stacks 99 and 30, removing 40 deletes the 30
        // and leaves 89.
        for (int i = list.Count - 1; i >= 0 && remainingCount > 0; i--)
        {
            var item = list[i];
            if (item.ItemID != itemID) continue;
            if (item.StackCount <= remainingCount)
            {
                remainingCount -= item.StackCount;
                list.RemoveAt(i);
            }
            else
            {
                // Goes through the property, which clamps at zero.
                item.StackCount -= remainingCount;
                remainingCount = 0;
            }
        }

        ItemEventHandler.CallItemRemoved(itemID, count, storageType);
        SaveInventory();
        // 触发失去动画
        if (showAnimation)
        {
            TriggerItemEffectAnimation(itemID, count, true);
        }

        return true;
    }

    /// <summary>
    /// 使用道具
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="count">数量</param>
    /// <returns>是否成功使用</returns>
    public bool UseItem(string itemID, int count = 1)
    {
        var itemData = GetItemData(itemID);
        if (itemData == null)
            return false;

        if (!itemData.isUsable)
        {
            Debug.LogWarning($"[ItemManager] 道具不可使用: {itemID}");
            return false;
        }

        // HasItem is called without an override, so the count is checked against the item's
        // configured storage list only.
        if (!HasItem(itemID, count))
        {
            Debug.Log($"[ItemManager] 道具数量不足: {itemID}");
            return false;
        }

        // The used event fires before removal, so listeners see the count before it drops. A
        // consumed item then also raises the removed event, with no popup.
        ItemEventHandler.CallItemUsed(itemID, count);

        if (itemData.isConsumedOnUse)
        {
            return RemoveItem(itemID, count);
        }

        return true;
    }

    /// <summary>
    /// 获取道具数量（纯读取，不修改）
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <returns>道具数量</returns>
    public int GetItemCount(string itemID, ItemStorageType? storageTypeOverride = null)
    {
        var itemData = GetItemData(itemID);
        if (itemData == null)
        {
            return 0;
        }
        ItemStorageType storageType = storageTypeOverride ?? itemData.storageType;
        var list = inventoryData.GetItemList(storageType);
        int totalCount = 0;
        foreach (var item in list)
        {
            if (item.ItemID == itemID)
            {
                // Sums every stack of the ID in the chosen list. An unknown ID yields 0, so
                // HasItem with a count of 0 or less is still true.
                totalCount += item.StackCount;
            }
        }
        return totalCount;
    }

    /// <summary>
    /// 检查是否拥有道具（纯读取）
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="count">需要的数量</param>
    /// <returns>是否拥有足够数量</returns>
    public bool HasItem(string itemID, int count = 1, ItemStorageType? storageTypeOverride = null)
    {
        return GetItemCount(itemID, storageTypeOverride) >= count;
    }

    /// <summary>
    /// 获取所有道具实例（按存储类型）
    /// </summary>
    /// <param name="storageType">存储类型</param>
    /// <returns>道具实例列表</returns>
    public List<ItemInstance> GetAllItems(ItemStorageType storageType)
    {
        var list = inventoryData.GetItemList(storageType);
        // A new list holding the same ItemInstance objects: reordering or removing entries does
        // not touch the inventory, but changing a stack's count does.
        return new List<ItemInstance>(list);
    }

    /// <summary>
    /// 清空指定存储类型的所有道具
    /// </summary>
    /// <param name="storageType">存储类型</param>
    public void ClearInventory(ItemStorageType storageType)
    {
        var list = inventoryData.GetItemList(storageType);
        list.Clear();
        // Raises only the update event, not a removal event per item.
        ItemEventHandler.CallInventoryUpdated(storageType);
        SaveInventory();
    }

    /// <summary>
    /// 强制设置道具数量（用于调试或特殊情况）
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="targetCount">目标数量</param>
    public void SetItemCount(string itemID, int targetCount, ItemStorageType? storageTypeOverride = null)
    {
        var itemData = GetItemData(itemID);
        if (itemData == null)
            return;
        ItemStorageType storageType = storageTypeOverride ?? itemData.storageType;
        var currentCount = GetItemCount(itemID, storageType);
        if (targetCount == currentCount)
            return;
        // A target of zero or below removes all stacks directly and falls through to the single
        // update event and save below.
        if (targetCount <= 0)
        {
            var list = inventoryData.GetItemList(storageType);
            list.RemoveAll(i => i.ItemID == itemID);
        }
        else if (targetCount > currentCount)
        {
            // Higher or lower targets delegate to AddItem or RemoveItem, which raise their own
            // events and save, hence the early returns; e.g. going from 5 to 8 adds 3, and from 5
            // to 2 removes 3. The resolved storage type is passed so both act on the list that was
            // counted.
            AddItem(itemID, targetCount - currentCount, storageTypeOverride: storageType);
            return;
        }
        else
        {
            RemoveItem(itemID, currentCount - targetCount, storageTypeOverride: storageType);
            return;
        }

        ItemEventHandler.CallInventoryUpdated(storageType);
        SaveInventory();

        Debug.Log($"[ItemManager] 强制设置 {itemID} 数量为: {targetCount}");
    }

    /// <summary>
    /// 清空所有临时道具（Session型）
    /// 在游戏初始化时调用，确保重新开始时没有残留的单局道具
    /// </summary>
    public void ClearAllTemporaryItems()
    {
        Debug.Log("[ItemManager] ========== 清空所有临时道具（游戏初始化） ==========");
        
        // Counts stacks, not total items.
        int sessionCount = inventoryData.GetItemList(ItemStorageType.Session).Count;
        
        ClearInventory(ItemStorageType.Session);
        
        Debug.Log($"[ItemManager] 已清空 {sessionCount} 个临时道具");
    }

    #endregion

    #region 道具排序和分类

    /// <summary>
    /// 按稀有度排序
    /// </summary>
    /// <param name="storageType">存储类型</param>
    /// <param name="descending">是否降序</param>
    public void SortByRarity(ItemStorageType storageType, bool descending = true)
    {
        var list = inventoryData.GetItemList(storageType);

        // List.Sort is not stable, and pairs with missing item data compare equal, so their
        // relative order may change. Equal rarity falls back to an ordinal name comparison.
        list.Sort((a, b) =>
        {
            var itemA = a.GetItemData();
            var itemB = b.GetItemData();

            if (itemA == null || itemB == null)
                return 0;

            int comparison = descending
                ? itemB.rarity.CompareTo(itemA.rarity)
                : itemA.rarity.CompareTo(itemB.rarity);

            if (comparison == 0)
            {
                return string.Compare(itemA.itemName, itemB.itemName, StringComparison.Ordinal);
            }

            return comparison;
        });

        ItemEventHandler.CallInventorySorted(storageType);
        // Saved so the new order is kept in the save slot.
        SaveInventory();
    }

    /// <summary>
    /// 按道具类型排序
    /// </summary>
    /// <param name="storageType">存储类型</param>
    public void SortByType(ItemStorageType storageType)
    {
        var list = inventoryData.GetItemList(storageType);

        list.Sort((a, b) =>
        {
            var itemA = a.GetItemData();
            var itemB = b.GetItemData();

            if (itemA == null || itemB == null)
                return 0;

            // Sorts by type ascending, then by rarity descending within a type.
            int comparison = itemA.itemType.CompareTo(itemB.itemType);

            if (comparison == 0)
            {
                return itemB.rarity.CompareTo(itemA.rarity);
            }

            return comparison;
        });

        ItemEventHandler.CallInventorySorted(storageType);
        SaveInventory();
    }

    /// <summary>
    /// 按道具数量排序
    /// </summary>
    /// <param name="storageType">存储类型</param>
    /// <param name="descending">是否降序</param>
    public void SortByCount(ItemStorageType storageType, bool descending = true)
    {
        var list = inventoryData.GetItemList(storageType);

        // Compares individual stacks, so two stacks of one item may end up apart.
        list.Sort((a, b) =>
        {
            if (!descending)
            {
                return a.StackCount.CompareTo(b.StackCount);
            }
            return b.StackCount.CompareTo(a.StackCount);
        });

        ItemEventHandler.CallInventorySorted(storageType);
        SaveInventory();
    }

    #endregion
    
    #region 存档加载读档接口

    public void SaveInventory()
    {
        if (SaveSystem.Instance == null)
        {
            Debug.LogWarning("[ItemManager] SaveSystem 未初始化");
            return;
        }

        // Both lists are written to the current slot and then the progress is saved, and with no
        // current slot nothing is written.
        var currentSlot = SaveSystem.Instance.gameProgress.GetCurrentSlot();
        if (currentSlot != null)
        {
            currentSlot.SaveGameData(inventoryData);
            SaveSystem.Instance.SaveGameProgress();
            Debug.Log("[ItemManager] 背包数据已保存");
        }
    }

    public void LoadInventory()
    {
        if (isInventoryLoaded)
            return;

        if (SaveSystem.Instance == null)
        {
            Debug.LogWarning("[ItemManager] SaveSystem 未初始化");
            return;
        }

        var currentSlot = SaveSystem.Instance.gameProgress.GetCurrentSlot();
        // Without a slot, or with no saved inventory, a fresh empty inventory is used.
        if (currentSlot != null && currentSlot.HasGameData<ItemInventoryData>())
        {
            inventoryData = currentSlot.LoadGameData<ItemInventoryData>();
            Debug.Log("[ItemManager] 背包数据已加载");
        }
        else
        {
            inventoryData = new ItemInventoryData();
            Debug.Log("[ItemManager] 创建新的背包数据");
        }

        // Set even when no save existed; only a missing SaveSystem returns before this, leaving a
        // later call free to try.
        isInventoryLoaded = true;
        
        // Both lists are announced so UI bound to either one refreshes.
        ItemEventHandler.CallInventoryUpdated(ItemStorageType.Account);
        ItemEventHandler.CallInventoryUpdated(ItemStorageType.Session);
    }
    #endregion

    /// <summary>
    /// 清理单局产生的道具和效果，游戏结束时调用
    /// </summary>
    public void ClearSessionItemsOnGameEnd()
    {
        // Has the same effect as ClearAllTemporaryItems: the session list is cleared, one session
        // update event fires and the inventory is saved. The only difference is that the list is
        // cleared directly rather than through ClearInventory.
        Debug.Log("[ItemManager] ========== 开始清理单局道具（游戏结束） ==========");
        
        // 记录清理前的数量
        int sessionCount = inventoryData.GetItemList(ItemStorageType.Session).Count;
        Debug.Log($"[ItemManager] 清理前Session道具数量: {sessionCount}");
        
        // 清空所有单局道具
        inventoryData.ClearSessionItems();
        
        Debug.Log("[ItemManager] Session道具已清空");
        
        // 通知UI更新（消除道具栏中的物品）
        ItemEventHandler.CallInventoryUpdated(ItemStorageType.Session);
        
        // 保存背包数据（必须在清理后立即保存，防止重开游戏时存档旧数据）
        SaveInventory();
        Debug.Log("[ItemManager] Account道具已保存到存档");
        
        Debug.Log("[ItemManager] ========== 单局道具清理完成 ==========");
    }

    /// <summary>
    /// 战斗结束获得碎片奖励
    /// </summary>
    public void AddBattleFragmentReward(int count)
    {
        if (AttributeManager.Instance == null)
            return;
        var attr = AttributeManager.Instance.GetIntAttribute("EnableBattleFragmentReward");
        // The attribute acts as an on/off flag, and any nonzero value grants the given count with
        // a popup.
        if (attr != 0)
        {
            AddItem(Settings.ItemName.cosmicFragmentName, count,true);
        }
    }

    public void AddGameFragmentReward()
    {
        if (AttributeManager.Instance == null)
            return;
        var count = AttributeManager.Instance.GetIntAttribute("MiniGameFragmentReward");
        // A negative value passes this check but is rejected by AddItem.
        if (count!=0)
        {
            AddItem(Settings.ItemName.cosmicFragmentName, count, true);
        }
    }
}
