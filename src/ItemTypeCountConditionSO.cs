/*
 * Condition asset that sums the stack counts of every item of one ItemType in a chosen storage and
 * checks the sum against targetCount with the chosen comparison, logging the result.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ItemTypeCountCondition", menuName = "事件/Conditions/Item Type Count Condition")]
public class ItemTypeCountConditionSO : ConditionSO
{
    /// <summary>
    /// Each member compares the summed count, on the left, with targetCount, on the right.
    /// </summary>
    public enum ComparisonType
    {
        GreaterThan,      // >
        GreaterOrEqual,   // >=
        Equal,            // ==
        LessOrEqual,      // <=
        LessThan          // <
    }
    
    [Header("条件设置")]
    [SerializeField] private ItemType itemType;
    [SerializeField] private ComparisonType comparison = ComparisonType.GreaterOrEqual;
    [SerializeField] private int targetCount = 1;
    [SerializeField] private ItemStorageType storageType;
    
    public override bool CheckCondition()
    {
        if (ItemManager.Instance == null)
        {
            Debug.LogWarning("[ItemTypeCountCondition] ItemManager 未初始化");
            return false;
        }
        
        // With nothing stored the sum stays 0, and the default setting of at least 1 then fails.
        var itemsInStorage = ItemManager.Instance.GetAllItems(storageType);
        int typeCount = 0;
        
        foreach (var item in itemsInStorage)
        {
            ItemSO itemData = item.GetItemData();
            // Entries without item data are skipped. A match adds its StackCount rather than 1, so
            // two stacks of 4 give 8.
            if (itemData != null && itemData.itemType == itemType)
            {
                typeCount += item.StackCount;
            }
        }
        
        bool result = CompareValue(typeCount);
        
        Debug.Log($"[ItemTypeCountCondition] 检查{itemType}类道具数量 {GetComparisonSymbol()} {targetCount}, 当前: {typeCount}, 结果: {result}");
        return result;
    }
    
    /// <summary>
    /// Example: Equal with targetCount 2 passes only for a sum of exactly 2. Any value not in the
    /// enum returns false.
    /// </summary>
    private bool CompareValue(int currentValue)
    {
        switch (comparison)
        {
            case ComparisonType.GreaterThan:
                return currentValue > targetCount;
            case ComparisonType.GreaterOrEqual:
                return currentValue >= targetCount;
            case ComparisonType.Equal:
                return currentValue == targetCount;
            case ComparisonType.LessOrEqual:
                return currentValue <= targetCount;
            case ComparisonType.LessThan:
                return currentValue < targetCount;
            default:
                return false;
        }
    }
    
    /// <summary>
    /// Only feeds the log line; an unknown comparison prints a question mark.
    /// </summary>
    private string GetComparisonSymbol()
    {
        switch (comparison)
        {
            case ComparisonType.GreaterThan:
                return ">";
            case ComparisonType.GreaterOrEqual:
                return "≥";
            case ComparisonType.Equal:
                return "=";
            case ComparisonType.LessOrEqual:
                return "≤";
            case ComparisonType.LessThan:
                return "<";
            default:
                return "?";
        }
    }
}
