using UnityEngine;

/// <summary>
/// 事件条件的抽象基类
/// </summary>
public abstract class ConditionSO : ScriptableObject
{
    /// <summary>
    /// 检查条件是否满足
    /// </summary>
    /// <returns>条件是否满足</returns>
    public abstract bool CheckCondition();
}
