/*
 * Condition asset that passes when CurioManager reports at least requiredCount repairable curios,
 * and fails without a CurioManager.
 */
using UnityEngine;

/// <summary>
/// 可修复奇物数量条件（压力阈值）
/// 用于检查当前可修复奇物数量是否达到压力阈值
/// </summary>
[CreateAssetMenu(menuName = "事件/Conditions/可修复奇物数量条件", fileName = "RepairableCurioCountConditionSO")]
public class RepairableCurioCountConditionSO : ConditionSO
{
    /// <summary>
    /// Min(1) keeps inspector values at 1 or more; at 1, a single repairable curio passes.
    /// </summary>
    [Min(1)] public int requiredCount = 1;

    /// <summary>
    /// 检查条件：当前可修复奇物数量是否达到压力阈值
    /// </summary>
    public override bool CheckCondition()
    {
        if (CurioManager.Instance == null)
        {
            return false;
        }
        
        int currentCount = CurioManager.Instance.GetRepairableCurioCount();
        return currentCount >= requiredCount;
    }
}
