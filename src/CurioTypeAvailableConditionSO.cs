/*
 * Counts curios of one configured CurioType, either still obtainable from CurioManager's available
 * pool or already owned by the player, and compares that number with targetCount.
 * checkAvailablePool switches the data source, CompareValue applies the chosen operator, and the
 * log line names which source was used. A missing CurioManager makes CheckCondition return false
 * with a warning.
 */
using UnityEngine;

/// <summary>
/// 特定奇物类型可用性条件
/// </summary>
[CreateAssetMenu(fileName = "CurioTypeAvailableCondition", menuName = "事件/Conditions/Curio Type Available Condition")]
public class CurioTypeAvailableConditionSO : ConditionSO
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
    
    [Header("条件设置")]
    [SerializeField] 
    private CurioType curioType;
    
    /// <summary>
    /// False by default, so a new asset checks the player's owned curios of curioType.
    /// </summary>
    [SerializeField]
    [Tooltip("检查可获取池还是已拥有")]
    private bool checkAvailablePool = false;
    
    [SerializeField] 
    private ComparisonType comparison = ComparisonType.GreaterOrEqual;
    
    /// <summary>
    /// Example: with checkAvailablePool on, LessThan and 1, the condition holds only once no curio
    /// of curioType remains obtainable.
    /// </summary>
    [SerializeField] 
    private int targetCount = 1;
    
    public override bool CheckCondition()
    {
        // Without the manager neither source can be read, so the condition fails.
        if (CurioManager.Instance == null)
        {
            Debug.LogWarning("[CurioTypeAvailableCondition] CurioManager 未初始化");
            return false;
        }
        
        int currentValue;
        
        // Only one source is queried per call; owned and obtainable counts are never combined.
        if (checkAvailablePool)
        {
            // 检查可获取池中该类型奇物数量
            currentValue = CurioManager.Instance.GetAvailableCurioCount(curioType);
        }
        else
        {
            // 检查已拥有的该类型奇物数量
            currentValue = CurioManager.Instance.GetPlayerCurios(curioType).Count;
        }
        
        bool result = CompareValue(currentValue);
        
        // Used only to label the log message.
        string poolDescription = checkAvailablePool ? "可获取池" : "已拥有";
        Debug.Log($"[CurioTypeAvailableCondition] 检查{poolDescription}中的{curioType}奇物: {GetComparisonSymbol()} {targetCount}, 当前: {currentValue}, 结果: {result}");
        
        return result;
    }
    
    /// <summary>
    /// 比较数值
    /// </summary>
    private bool CompareValue(int currentValue)
    {
        // Current value on the left, targetCount on the right; an unknown operator fails the
        // condition.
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
