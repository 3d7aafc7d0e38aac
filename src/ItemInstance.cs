/*
 * One stored stack of an item, with a count clamped at zero by its property and a random GUID per
 * instance. Item data is fetched lazily through ItemManager, and the stacking helpers treat
 * missing data as unstackable and full.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemInstance
{
    [SerializeField] private string itemID;
    [SerializeField] private int stackCount;
    [SerializeField] private string instanceID;

    /// <summary>
    /// Not serialized, so it is fetched again after loading, and a failed lookup is not cached.
    /// </summary>
    [NonSerialized] private ItemSO cachedItemData;

    public string ItemID => itemID;

    public int StackCount
    {
        get => stackCount;
        set => stackCount = Mathf.Max(0, value);
    }

    public string InstanceID => instanceID;

    public ItemSO GetItemData()
    {
        if (cachedItemData == null)
        {
            cachedItemData = ItemManager.Instance?.GetItemData(itemID);
        }
        return cachedItemData;
    }

    public ItemInstance(string itemID, int count = 1)
    {
        this.itemID = itemID;
        this.stackCount = count;
        this.instanceID = Guid.NewGuid().ToString();
    }

    public bool CanStackWith(ItemInstance other)
    {
        if (other == null)
            return false;

        var itemData = GetItemData();
        if (itemData == null || !itemData.isStackable)
            return false;

        // Only this item's data is checked, not the other stack's count or fullness.
        return this.itemID == other.itemID;
    }

    /// <summary>
    /// Returns what did not fit: with max 99, stack 95 and amount 10, it adds 4 and returns 6.
    /// </summary>
    public int TryStack(int amount)
    {
        var itemData = GetItemData();
        if (itemData == null || !itemData.isStackable)
            return amount;

        int spaceAvailable = itemData.maxStackCount - this.stackCount;
        if (spaceAvailable <= 0)
            return amount;

        int toStack = Mathf.Min(spaceAvailable, amount);
        this.stackCount += toStack;
        return amount - toStack;
    }

    public bool IsStackFull()
    {
        var itemData = GetItemData();
        if (itemData == null)
            return true;
        return stackCount >= itemData.maxStackCount;
    }

    public int GetRemainingStackSpace()
    {
        var itemData = GetItemData();
        if (itemData == null)
            return 0;
        return itemData.maxStackCount - stackCount;
    }

    public ItemInstance Clone()
    {
        // The copy gets a new GUID, so its InstanceID differs.
        return new ItemInstance(itemID, stackCount);
    }
}
