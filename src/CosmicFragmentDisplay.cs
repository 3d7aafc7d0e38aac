/*
 * Shows how many cosmic fragments the player owns in a TMP text, using the item ID in
 * Settings.ItemName.cosmicFragmentName. When autoRefresh is set, OnEnable subscribes to
 * ItemEventHandler's item-added, item-removed and inventory-updated events, and OnDisable removes
 * those three handlers. Every enable also draws the text once. Item events redraw only when their
 * item ID matches the fragment ID, while inventory updates always redraw. Each redraw reads the
 * count from ItemManager and passes it through displayFormat.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// 天体碎片显示组件
///   显示玩家拥有的天体碎片总数
/// </summary>
public class CosmicFragmentDisplay : MonoBehaviour
{
    [Header("UI引用")]
    [SerializeField] private TMP_Text fragmentCountText;

    [Header("显示配置")]
    [Tooltip("显示格式，{0}会被替换为碎片数量")]
    [SerializeField] private string displayFormat = "{0}";

    [SerializeField]
    [Tooltip("是否自动刷新（监听道具变化事件）")]
    private bool autoRefresh = true;

    private void Awake()
    {
        if (fragmentCountText == null)
            fragmentCountText = GetComponent<TMP_Text>();

        if (fragmentCountText == null)
        {
            Debug.LogError("[CosmicFragmentDisplay] 未找到TMP_Text组件");
        }
    }

    private void OnEnable()
    {
        if (autoRefresh)
        {
            // 订阅道具事件
            ItemEventHandler.OnItemAdded += OnItemChanged;
            ItemEventHandler.OnItemRemoved += OnItemChanged;
            ItemEventHandler.OnInventoryUpdated += OnInventoryUpdated;
        }

        // 初始显示
        RefreshDisplay();
    }

    private void OnDisable()
    {
        // The flag is read again here, so these removals match the earlier subscriptions only if
        // autoRefresh has the same value as when OnEnable ran.
        if (autoRefresh)
        {
            // 取消事件订阅
            ItemEventHandler.OnItemAdded -= OnItemChanged;
            ItemEventHandler.OnItemRemoved -= OnItemChanged;
            ItemEventHandler.OnInventoryUpdated -= OnInventoryUpdated;
        }
    }

    /// <summary>
    /// 道具变化时刷新显示
    /// </summary>
    private void OnItemChanged(string itemID, int count, ItemStorageType storageType)
    {
        if (itemID == Settings.ItemName.cosmicFragmentName)
        {
            RefreshDisplay();
        }
    }

    /// <summary>
    /// 库存更新时刷新显示
    /// </summary>
    private void OnInventoryUpdated(ItemStorageType storageType)
    {
        RefreshDisplay();
    }

    /// <summary>
    /// 刷新显示
    /// </summary>
    public void RefreshDisplay()
    {
        // Returns without changing the text if it has no text component or ItemManager does not
        // exist yet, for example when OnEnable runs first; a later event then fills the text.
        if (fragmentCountText == null || ItemManager.Instance == null)
            return;

        int count = ItemManager.Instance.GetItemCount(Settings.ItemName.cosmicFragmentName);
        fragmentCountText.text = string.Format(displayFormat, count);

    }

    /// <summary>
    /// 设置显示格式
    /// </summary>
    public void SetDisplayFormat(string format)
    {
        displayFormat = format;
        // Redraws at once, so the new format appears without waiting for an item event.
        RefreshDisplay();
    }
}
