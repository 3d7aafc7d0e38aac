using System;

/// <summary>
/// 道具事件处理器
/// 静态方法提供道具系统统一的事件广播机制，用于解耦道具系统与其他模块
/// </summary>
public static class ItemEventHandler
{
    #region 事件定义

    /// <summary>
    /// 道具添加事件
    /// </summary>
    public static event Action<string, int, ItemStorageType> OnItemAdded;

    /// <summary>
    /// 道具移除事件
    /// </summary>
    public static event Action<string, int, ItemStorageType> OnItemRemoved;

    /// <summary>
    /// 道具使用事件
    /// </summary>
    public static event Action<string, int> OnItemUsed;

    /// <summary>
    /// 道具数量变化事件
    /// </summary>
    public static event Action<string, int, ItemStorageType> OnItemCountChanged;

    /// <summary>
    /// 背包更新事件
    /// </summary>
    public static event Action<ItemStorageType> OnInventoryUpdated;

    /// <summary>
    /// 背包排序事件
    /// </summary>
    public static event Action<ItemStorageType> OnInventorySorted;

    #endregion

    #region 事件调用方法

    /// <summary>
    /// 触发道具添加事件
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="count">数量</param>
    /// <param name="storageType">存储类型</param>
    public static void CallItemAdded(string itemID, int count, ItemStorageType storageType)
    {
        // Every add also raises a general update for the same storage so listeners bound only to
        // updates refresh.
        OnItemAdded?.Invoke(itemID, count, storageType);
        OnInventoryUpdated?.Invoke(storageType);
    }

    /// <summary>
    /// 触发道具移除事件
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="count">数量</param>
    /// <param name="storageType">存储类型</param>
    public static void CallItemRemoved(string itemID, int count, ItemStorageType storageType)
    {
        // As with adds, a removal also raises the general update event.
        OnItemRemoved?.Invoke(itemID, count, storageType);
        OnInventoryUpdated?.Invoke(storageType);
    }

    /// <summary>
    /// 触发道具使用事件
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="count">数量</param>
    public static void CallItemUsed(string itemID, int count)
    {
        // Carries no storage type and raises no inventory update; any count change comes from a
        // later removal.
        OnItemUsed?.Invoke(itemID, count);
    }

    /// <summary>
    /// 触发道具数量变化事件
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="newCount">新数量</param>
    /// <param name="storageType">存储类型</param>
    public static void CallItemCountChanged(string itemID, int newCount, ItemStorageType storageType)
    {
        // Nothing in these files raises this; listeners only get calls from code that calls it
        // directly.
        OnItemCountChanged?.Invoke(itemID, newCount, storageType);
    }

    /// <summary>
    /// 触发背包更新事件
    /// </summary>
    /// <param name="storageType">存储类型</param>
    public static void CallInventoryUpdated(ItemStorageType storageType)
    {
        OnInventoryUpdated?.Invoke(storageType);
    }

    /// <summary>
    /// 触发背包排序事件
    /// </summary>
    /// <param name="storageType">存储类型</param>
    public static void CallInventorySorted(ItemStorageType storageType)
    {
        // Sorting raises only this event, not OnInventoryUpdated.
        OnInventorySorted?.Invoke(storageType);
    }

    #endregion
}
