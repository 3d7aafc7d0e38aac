using System;

/// <summary>
/// 战前事件（静态）：战斗开始前、所有增强效果实例化并施加完毕后触发，
/// 供需要统计祝福 Buff 的增强效果在此时结算
/// </summary>
public static class PreBattleEvent
{
    /// <summary>
    /// 增强效果实例化完成后
    /// </summary>
    public static event Action OnPostEnhancementInstantiation;

    public static void CallPostEnhancementInstantiation()
    {
        OnPostEnhancementInstantiation?.Invoke();
    }
}
