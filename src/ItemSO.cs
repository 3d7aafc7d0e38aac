/*
 * Designer-authored item definition holding display data, rarity, stacking limits, storage type,
 * and use and price settings, with editor-time fixes for missing IDs and non-stackable items.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Item_", menuName = "Item/Item Data")]
public class ItemSO : ScriptableObject
{
    [Header("基础信息")]
    [Tooltip("道具唯一ID")]
    public string itemID;

    [Tooltip("道具名称")]
    public string itemName;

    [Tooltip("道具图标")]
    public Sprite icon;

    [Tooltip("道具介绍")]
    [TextArea(3, 6)]
    public string description;

    [Header("稀有度")]
    [Tooltip("道具星级（稀有度）")]
    public ItemRarity rarity = ItemRarity.OneStar;

    [Header("堆叠设置")]
    [Tooltip("是否可堆叠")]
    public bool isStackable = true;

    [Min(1)]
    [Tooltip("最大堆叠数量")]
    public int maxStackCount = 99;

    [Header("存储类型")]
    [Tooltip("存储类型：Account=账户永久，Session=单局临时")]
    public ItemStorageType storageType = ItemStorageType.Session;

    [Header("道具类型（可选）")]
    [Tooltip("道具类型分类")]
    public ItemType itemType = ItemType.Other;

    [Header("使用设置")]
    [Tooltip("是否可使用/消耗")]
    public bool isUsable = false;

    [Tooltip("使用后是否消耗")]
    public bool isConsumedOnUse = true;

    [Header("其他设置")]
    [Tooltip("售价（如果可出售）")]
    public int sellPrice = 0;

    [Tooltip("购买价格（如果可购买）")]
    public int buyPrice = 0;

    public string GetDisplayName()
    {
        // Appends a star and the rarity enum's integer value to the name.
        return $"{itemName} ★{(int)rarity}";
    }

    private void OnValidate()
    {
        // OnValidate runs in the editor. An empty ID takes the asset's name, and a non-stackable
        // item is forced to a max stack of 1, so every instance counts as a full stack.
        if (string.IsNullOrEmpty(itemID))
        {
            itemID = name;
        }

        if (!isStackable)
        {
            maxStackCount = 1;
        }
    }
}
