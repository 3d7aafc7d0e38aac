/*
 * Condition asset that compares CurioManager ownership of each listed curio with requireOwned,
 * passing when all of them or any of them match.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[CreateAssetMenu(fileName = "SpecificCurioCondition", menuName = "事件/Conditions/Specific Curio Condition")]
public class SpecificCurioConditionSO : ConditionSO
{
    public enum CheckMode
    {
        All,    // 所有奇物都满足条件
        Any     // 任一奇物满足条件
    }
    
    [Header("条件设置")]
    [SerializeField] private List<CurioSO> targetCurios = new List<CurioSO>();
    /// <summary>
    /// All is the first enum value, so new assets check every curio by default.
    /// </summary>
    [SerializeField] private CheckMode checkMode;
    [SerializeField] private bool requireOwned = true;
    
    public override bool CheckCondition()
    {
        if (CurioManager.Instance == null)
        {
            Debug.LogWarning("[SpecificCurioCondition] CurioManager 未初始化");
            return false;
        }
        
        // An empty list passes, while a missing CurioManager fails.
        if (targetCurios == null || targetCurios.Count == 0)
        {
            Debug.LogWarning("[SpecificCurioCondition] 未设置任何目标奇物");
            return true;
        }
        
        // Starts false, so a mode outside the enum fails. Example: with requireOwned false in All
        // mode, the condition passes only if none of the listed curios is owned.
        bool result = false;
        
        if (checkMode == CheckMode.All)
        {
            result = targetCurios.All(c => CurioManager.Instance.HasCurio(c) == requireOwned);
        }
        else if (checkMode == CheckMode.Any)
        {
            result = targetCurios.Any(c => CurioManager.Instance.HasCurio(c) == requireOwned);
        }
        
        Debug.Log($"[SpecificCurioCondition] 检查模式: {checkMode}, 目标数量: {targetCurios.Count}, 结果: {result}");
        
        return result;
    }
}
