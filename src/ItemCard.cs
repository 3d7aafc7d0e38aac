/*
 * Fills one item card from an item ID and a count. Initialize stores the count and looks up the
 * ItemSO through ItemManager. On success, SetupCard sets the icon and count text, then sets the
 * rarity background and star from ItemManager's RarityConfig. If the ID is unknown, it logs and
 * returns before touching any UI.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 道具卡片组件
///   挂载在道具卡片预制体上，用于显示单个道具
/// </summary>
public class ItemCard : MonoBehaviour
{
    [Header("UI组件")]
    [SerializeField] private Image iconImage;              // 道具图标
    [SerializeField] private TMP_Text itemCountText;        // 道具数量（如：1/5）
    [SerializeField] private Image rarityBackground;       // 稀有度背景

    [Header("稀有度显示")]
    [SerializeField] private Image rarityStar;             // 稀有度星级图标

    private ItemSO itemData;
    private int itemCount;

    /// <summary>
    /// 初始化道具卡片
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="count">道具数量</param>
    public void Initialize(string itemID, int count)
    {
        // The count is stored before the lookup, so GetItemCount returns it even when no item data
        // was found.
        itemCount = count;

        // 从ItemManager获取道具数据
        itemData = ItemManager.Instance.GetItemData(itemID);

        if (itemData == null)
        {
            Debug.LogError($"[ItemCard] 未找到物品数据: {itemID}");
            return;
        }

        // 设置UI显示
        SetupCard();
    }

    /// <summary>
    /// 设置卡片UI显示
    /// </summary>
    private void SetupCard()
    {
        // 设置道具图标
        if (iconImage != null && itemData.icon != null)
        {
            // The previous sprite stays if the item has no icon.
            iconImage.sprite = itemData.icon;
        }

        // 设置道具数量
        if (itemCountText != null)
        {
            // Only the count itself is written, for example 5 becomes "5".
            itemCountText.text = $"{itemCount}";
        }

        // 设置稀有度显示
        SetupRarityDisplay();
    }

    /// <summary>
    /// 设置稀有度显示
    /// </summary>
    private void SetupRarityDisplay()
    {
        // 从ItemManager获取RarityConfig
        RarityConfig rarityConfig = ItemManager.Instance.GetRarityConfig();

        // Both sprites are chosen by itemData.rarity from the same RarityConfig; without a config
        // neither image changes.
        if (rarityConfig != null && rarityBackground != null)
        {
            // 使用RarityConfig中的背景图片
            rarityBackground.sprite = rarityConfig.GetSmallBackground(itemData.rarity);
        }

        // 设置星级图标
        if (rarityConfig != null && rarityStar != null)
        {
            // 使用RarityConfig中的星级图标
            rarityStar.sprite = rarityConfig.GetStarIcon(itemData.rarity);
        }
    }

    /// <summary>
    /// 获取道具数据
    /// </summary>
    public ItemSO GetItemData()
    {
        // Null if the last Initialize had an unknown ID or Initialize was never called.
        return itemData;
    }

    /// <summary>
    /// 获取道具数量
    /// </summary>
    public int GetItemCount()
    {
        return itemCount;
    }
}
