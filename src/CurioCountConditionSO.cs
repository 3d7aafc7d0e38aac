/*
 * Checks how many curios the player owns, either in total or only positive or only negative ones,
 * against a configured target using a chosen comparison. CheckCondition queries CurioManager
 * directly, picking the count source from countType, then passes the number to CompareValue and
 * logs the result with the symbol from GetComparisonSymbol. A missing manager makes the check
 * return false with a warning instead of counting.
 */
using UnityEngine;

/// <summary>
/// 奇物数量条件
/// </summary>
[CreateAssetMenu(fileName = "CurioCountCondition", menuName = "事件/Conditions/Curio Count Condition")]
public class CurioCountConditionSO : ConditionSO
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
    /// 统计类型
    /// </summary>
    public enum CountType
    {
        Total,      // 全部奇物
        Positive,   // 正面奇物
        Negative    // 负面奇物
    }
    
    /// <summary>
    /// Decides which CurioManager query feeds the comparison; Total is the default.
    /// </summary>
    [SerializeField] 
    [Header("条件设置")]
    private CountType countType;
    
    [SerializeField] 
    private ComparisonType comparison = ComparisonType.GreaterOrEqual;
    
    /// <summary>
    /// Compared against the live count; with the default GreaterOrEqual and 1, owning any curio of
    /// the selected kind satisfies the condition.
    /// </summary>
    [SerializeField] 
    private int targetCount = 1;
    
    public override bool CheckCondition()
    {
        // Without the manager no count is available, so the condition fails.
        if (CurioManager.Instance == null)
        {
            Debug.LogWarning("[CurioCountCondition] CurioManager 未初始化");
            return false;
        }
        
        int currentValue;
        
        switch (countType)
        {
            case CountType.Total:
                // Total uses the size of the owned list, while the positive and negative cases use
                // the manager's own counters.
                currentValue = CurioManager.Instance.GetPlayerCurios().Count;
                break;
            case CountType.Positive:
                currentValue = CurioManager.Instance.GetPlayerPositiveCurioCount();
                break;
            case CountType.Negative:
                currentValue = CurioManager.Instance.GetPlayerNegativeCurioCount();
                break;
            // Values outside the enum compare a count of 0 against targetCount.
            default:
                currentValue = 0;
                break;
        }
        
        bool result = CompareValue(currentValue);
        
        // The log prints the countType enum name as it stands.
        Debug.Log($"[CurioCountCondition] 检查奇物数量: {countType} {GetComparisonSymbol()} {targetCount}, 当前: {currentValue}, 结果: {result}");
        
        return result;
    }
    
    /// <summary>
    /// 比较数值
    /// </summary>
    private bool CompareValue(int currentValue)
    {
        // Example: Negative with LessThan and target 1 holds only while the player owns no
        // negative curio.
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
}
