/*
 * Condition asset that tests a list of curios against CurioManager. Depending on the mode, it
 * requires every listed curio, or at least one, to match the owned or not-owned setting.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MultipleCurioCondition", menuName = "事件/Conditions/Multiple Curio Condition")]
public class MultipleCurioConditionSO : ConditionSO
{
    public enum LogicType
    {
        Any,    // 满足任意条件
        All     // 满足所有条件
    }
    
    /// <summary>
    /// Any is the enum's first value, so a new asset starts in Any mode.
    /// </summary>
    [Header("条件设置")]
    [SerializeField] private LogicType logicType;
    [SerializeField] private CurioSO[] targetCurios;
    [SerializeField] private bool requireOwned = true;
    
    public override bool CheckCondition()
    {
        if (CurioManager.Instance == null)
        {
            Debug.LogWarning("[MultipleCurioCondition] CurioManager 未初始化");
            return false;
        }
        
        // An empty or unset list passes, while a missing CurioManager fails.
        if (targetCurios == null || targetCurios.Length == 0)
        {
            Debug.LogWarning("[MultipleCurioCondition] 未设置目标奇物列表");
            return true;
        }
        
        bool result;
        
        // All starts true and stops at the first failing curio; Any starts false and stops at the
        // first match. Null entries are skipped in both modes, so a list holding only nulls passes
        // in All mode and fails in Any mode.
        if (logicType == LogicType.All)
        {
            // 需要满足所有条件
            result = true;
            foreach (var curio in targetCurios)
            {
                if (curio == null) continue;
                
                bool hasCurio = CurioManager.Instance.HasCurio(curio);
                bool meetsCondition = requireOwned ? hasCurio : !hasCurio;
                
                if (!meetsCondition)
                {
                    result = false;
                    break;
                }
            }
        }
        else
        {
            // 只需要满足任意一个条件
            result = false;
            foreach (var curio in targetCurios)
            {
                if (curio == null) continue;
                
                bool hasCurio = CurioManager.Instance.HasCurio(curio);
                bool meetsCondition = requireOwned ? hasCurio : !hasCurio;
                
                if (meetsCondition)
                {
                    result = true;
                    break;
                }
            }
        }
        
        Debug.Log($"[MultipleCurioCondition] 检查多个奇物 ({logicType}), 结果: {result}");
        
        return result;
    }
}
