/*
 * Condition asset that passes when an item is held, or when it is not held, in one storage type.
 * It logs the outcome using the item's display name when the item data is found.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ItemOwnershipCondition", menuName = "事件/Conditions/Item Ownership Condition")]
public class ItemOwnershipConditionSO : ConditionSO
{
    [Header("条件设置")]
    [SerializeField] private string itemID;
    [SerializeField] private bool requireOwned = true;
    [SerializeField] private ItemStorageType storageType;
    
    public override bool CheckCondition()
    {
        if (ItemManager.Instance == null)
        {
            Debug.LogWarning("[ItemOwnershipCondition] ItemManager 未初始化");
            return false;
        }
        
        // An unset item ID makes the condition pass, unlike a missing ItemManager, which makes it
        // fail.
        if (string.IsNullOrEmpty(itemID))
        {
            Debug.LogWarning("[ItemOwnershipCondition] 未设置道具ID");
            return true;
        }
        
        bool hasItem = ItemManager.Instance.HasItem(itemID, 1, storageType);
        // With requireOwned false the result is inverted, so the condition passes only when
        // HasItem reports false.
        bool result = requireOwned ? hasItem : !hasItem;
        
        ItemSO itemData = ItemManager.Instance.GetItemData(itemID);
        string itemName = itemData != null ? itemData.itemName : itemID;
        
        Debug.Log($"[ItemOwnershipCondition] 检查道具: {itemName}, 需要: {(requireOwned ? "拥有" : "未拥有")}, 结果: {result}");
        
        return result;
    }
}
