/*
 * Condition asset that totals the stack counts of all items of one rarity in a chosen storage and
 * compares that total with targetCount using the selected operator, logging the check.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ItemRarityCondition", menuName = "事件/Conditions/Item Rarity Condition")]
public class ItemRarityConditionSO : ConditionSO
{
    /// <summary>
    /// Each operator places the current total on the left and targetCount on the right.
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
    [SerializeField] private ItemRarity rarity;
    [SerializeField] private ComparisonType comparison = ComparisonType.GreaterOrEqual;
    [SerializeField] private int targetCount = 1;
    [SerializeField] private ItemStorageType storageType;
    
    public override bool CheckCondition()
    {
        if (ItemManager.Instance == null)
        {
            Debug.LogWarning("[ItemRarityCondition] ItemManager 未初始化");
            return false;
        }
        
        // An empty storage gives a total of 0, so with the default of at least 1 the condition
        // fails.
        var itemsInStorage = ItemManager.Instance.GetAllItems(storageType);
        int rarityCount = 0;
        
        foreach (var item in itemsInStorage)
        {
            ItemSO itemData = item.GetItemData();
            // Items whose data cannot be found are skipped. A matching item adds its whole stack,
            // so stacks of 3 and 2 count as 5.
            if (itemData != null && itemData.rarity == rarity)
            {
                rarityCount += item.StackCount;
            }
        }
        
        bool result = CompareValue(rarityCount);
        
        Debug.Log($"[ItemRarityCondition] 检查{rarity}稀有度道具数量 {GetComparisonSymbol()} {targetCount}, 当前: {rarityCount}, 结果: {result}");
        return result;
    }
    
    /// <summary>
    /// Example: LessThan with targetCount 1 passes only when the total is 0. A comparison value
    /// outside the enum fails.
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
    /// The symbol is used only in the log message.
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
