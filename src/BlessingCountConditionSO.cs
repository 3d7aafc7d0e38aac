/*
 * Counts the player's blessings from BlessingManager under one filter chosen in the inspector and
 * tests that count against targetCount with the chosen comparison. CheckCondition is the single
 * entry point: it returns false with a warning when the manager instance is missing, otherwise
 * runs GetCurrentCount and then CompareValue, and logs the outcome with a readable operator and
 * filter description. The asset holds only serialized settings, so every call re-reads live
 * blessing data and the result reflects the moment it is asked.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 祝福数量条件
/// </summary>
[CreateAssetMenu(fileName = "BlessingCountCondition", menuName = "事件/Conditions/Blessing Count Condition")]
public class BlessingCountConditionSO : ConditionSO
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
        Total,              // 所有祝福
        OneStar,            // 一星祝福
        TwoStar,            // 二星祝福
        ThreeStar,          // 三星祝福
        SpecificEffect,     // 特定效果类型
        WithSpecialEffect,  // 有特殊效果的祝福
    }
    
    /// <summary>
    /// Selects which subset of the player's blessings GetCurrentCount tallies; Total is the first
    /// enum member, so a new asset counts every blessing.
    /// </summary>
    [SerializeField] 
    [Header("条件设置")]
    private CountType countType;
    
    [SerializeField] 
    private ComparisonType comparison = ComparisonType.GreaterOrEqual;
    
    /// <summary>
    /// Right-hand side of every comparison; with the default GreaterOrEqual and 1, the condition
    /// holds once at least one matching blessing is owned.
    /// </summary>
    [SerializeField] 
    private int targetCount = 1;
    
    /// <summary>
    /// Read only by the SpecificEffect branch of GetCurrentCount and by its log description; the
    /// other count types ignore it.
    /// </summary>
    [Header("特定效果类型（仅当 CountType 为 SpecificEffect 时使用）")]
    [SerializeField] 
    private BlessingEffectType specificEffectType;
    
    public override bool CheckCondition()
    {
        // Without the manager there is nothing to count, so the condition fails rather than
        // treating the count as zero.
        if (BlessingManager.Instance == null)
        {
            Debug.LogWarning("[BlessingCountCondition] BlessingManager 未初始化");
            return false;
        }
        
        int currentCount = GetCurrentCount();
        bool result = CompareValue(currentCount);
        
        // Logging runs on every check, so each evaluation leaves a trace with the filter,
        // operator, target and current count.
        Debug.Log($"[BlessingCountCondition] 检查祝福数量: {GetCountTypeDescription()} {GetComparisonSymbol()} {targetCount}, 当前: {currentCount}, 结果: {result}");
        
        return result;
    }
    
    /// <summary>
    /// 获取当前符合条件的祝福数量
    /// </summary>
    private int GetCurrentCount()
    {
        // Fetched fresh on each call; each Linq Count branch below walks the whole collection once
        // per evaluation.
        var playerBlessings = BlessingManager.Instance.GetPlayerBlessings();
        
        switch (countType)
        {
            case CountType.Total:
                return playerBlessings.Count;
                
            case CountType.OneStar:
                return playerBlessings.Count(b => b.rarity == BlsRarity.OneStar);
                
            case CountType.TwoStar:
                return playerBlessings.Count(b => b.rarity == BlsRarity.TwoStar);
                
            case CountType.ThreeStar:
                return playerBlessings.Count(b => b.rarity == BlsRarity.ThreeStar);
                
            case CountType.SpecificEffect:
                // Exact match on the effect type, so setting specificEffectType to 无 counts
                // exactly the blessings that WithSpecialEffect leaves out.
                return playerBlessings.Count(b => b.SpecialEffectType == specificEffectType);
                
            case CountType.WithSpecialEffect:
                // 有特殊效果的祝福（SpecialEffectType != BlessingEffectType.无）
                return playerBlessings.Count(b => b.SpecialEffectType != BlessingEffectType.无);
                
            // Reached only for values outside the declared enum members, which count as zero.
            default:
                return 0;
        }
    }
    
    /// <summary>
    /// 比较数值
    /// </summary>
    private bool CompareValue(int currentValue)
    {
        // Example: with targetCount 3, a count of 3 passes GreaterOrEqual, Equal and LessOrEqual
        // but fails GreaterThan and LessThan.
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
                // An unrecognised comparison value always fails the condition.
                return false;
        }
    }
    
    /// <summary>
    /// 获取比较符号
    /// </summary>
    private string GetComparisonSymbol()
    {
        // Used only for the log line; "?" marks a comparison value outside the enum.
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
    /// 获取统计类型描述
    /// </summary>
    private string GetCountTypeDescription()
    {
        switch (countType)
        {
            case CountType.Total: return "全部祝福";
            case CountType.OneStar: return "一星祝福";
            case CountType.TwoStar: return "二星祝福";
            case CountType.ThreeStar: return "三星祝福";
            // Embeds the configured effect type's name so the log shows which effect was counted.
            case CountType.SpecificEffect: return $"效果类型[{specificEffectType}]祝福";
            case CountType.WithSpecialEffect: return "拥有特殊效果的祝福";
            default: return "未知类型";
        }
    }
}
