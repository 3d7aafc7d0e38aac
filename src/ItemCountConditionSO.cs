/*
 * Tests how many of one item, identified by itemID, the player holds in ItemManager against a
 * target count. CheckCondition fails when the manager singleton is missing, passes when no itemID
 * is set, and otherwise compares GetItemCount's result through CompareValue. The item's display
 * name is looked up only for logging and falls back to the raw ID. CreateCustomCondition builds
 * the same condition in code without an asset file.
 */
using UnityEngine;

/// <summary>
/// 道具数量条件
/// </summary>
[CreateAssetMenu(fileName = "ItemCountCondition", menuName = "事件/Conditions/Item Count Condition")]
public class ItemCountConditionSO : ConditionSO
{
    /// <summary>
    /// 比较类型
    /// </summary>
    public enum ComparisonType
    {
        GreaterThan,        // 大于
        GreaterOrEqual,     // 大于等于
        Equal,              // 等于
        LessOrEqual,        // 小于等于
        LessThan            // 小于
    }
    
    /// <summary>
    /// Key passed to both GetItemCount and GetItemData; null or empty skips the count entirely.
    /// </summary>
    [SerializeField] 
    [Header("条件设置")]
    private string itemID; // 道具ID
    
    [SerializeField] 
    private ComparisonType comparison = ComparisonType.GreaterOrEqual;
    
    /// <summary>
    /// Example: with GreaterOrEqual and 1, holding one copy of itemID passes and holding none
    /// fails.
    /// </summary>
    [SerializeField] 
    private int targetCount = 1;
    
    public override bool CheckCondition()
    {
        if (Singleton<ItemManager>.Instance == null)
        {
            Debug.LogWarning("[ItemCountCondition] ItemManager 未初始化");
            return false;
        }
        
        // This check comes after the manager check, so a missing manager still fails even when no
        // ID is set.
        if (string.IsNullOrEmpty(itemID))
        {
            Debug.LogWarning("[ItemCountCondition] 未设置道具ID");
            return true; // 如果没有设置道具ID，默认返回true
        }
        
        int currentCount = Singleton<ItemManager>.Instance.GetItemCount(itemID);
        bool result = CompareValue(currentCount);
        
        // Runs after the comparison and only affects the log text, never the result.
        ItemSO itemData = Singleton<ItemManager>.Instance.GetItemData(itemID);
        string itemName = itemData != null ? itemData.itemName : itemID;
        
        Debug.Log($"[ItemCountCondition] 检查道具数量: {itemName} {GetComparisonSymbol()} {targetCount}, 当前: {currentCount}, 结果: {result}");
        
        return result;
    }
    
    /// <summary>
    /// 比较数值
    /// </summary>
    private bool CompareValue(int currentValue)
    {
        // Example: Equal with targetCount 0 holds exactly when the player holds none of the item.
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
    /// 获取比较符号
    /// </summary>
    private string GetComparisonSymbol()
    {
        switch (comparison)
        {
            case ComparisonType.GreaterThan: return ">";
            case ComparisonType.GreaterOrEqual: return "≥";
            case ComparisonType.Equal: return "=";
            case ComparisonType.LessOrEqual: return "≤";
            case ComparisonType.LessThan: return "<";
            default: return "?";
        }
    }
    
    /// <summary>
    /// 创建自定义道具数量条件
    /// </summary>
    public static ItemCountConditionSO CreateCustomCondition(string itemID, ComparisonType comparisonType, int targetAmount)
    {
        // CreateInstance builds an in-memory ScriptableObject that is not saved as an asset; the
        // private serialized fields are assigned directly because the class exposes no setters.
        var condition = CreateInstance<ItemCountConditionSO>();
        condition.itemID = itemID;
        condition.comparison = comparisonType;
        condition.targetCount = targetAmount;
        return condition;
    }
}
