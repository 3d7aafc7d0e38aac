using System;
using System.Collections.Generic;

/// <summary>
/// 道具背包数据容器
/// 用于存储账户级和单局级的道具数据，支持序列化保存
/// </summary>
[Serializable]
public class ItemInventoryData
{
    /// <summary>
    /// 根据存储类型获取道具列表
    /// </summary>
    /// <param name="storageType">存储类型</param>
    /// <returns>对应的道具列表</returns>
    public List<ItemInstance> GetItemList(ItemStorageType storageType)
    {
        // Any value other than Account maps to the session list.
        return storageType == ItemStorageType.Account ? accountItems : sessionItems;
    }

    /// <summary>
    /// 清空单局级道具列表
    /// </summary>
    public void ClearSessionItems()
    {
        // Clears the list in place, so lists handed out earlier by GetItemList see it empty.
        sessionItems.Clear();
    }

    /// <summary>
    /// 账户级道具列表（随存档保存）
    /// </summary>
    public List<ItemInstance> accountItems = new List<ItemInstance>();

    /// <summary>
    /// 单局级道具列表（游戏内临时道具）
    /// </summary>
    public List<ItemInstance> sessionItems = new List<ItemInstance>();
}
