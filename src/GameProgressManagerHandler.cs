/*
 * Static event hub for run progress: world start and end, step count changes, plant usage and team
 * changes are broadcast to subscribers through Call methods. Step consumption works differently:
 * it is a veto query, where CallStepConsumptionIntercepted asks every handler and reports whether
 * any of them wants to block the spend.
 */
using System;

/// <summary>
/// 游戏进度事件处理器（静态类）：世界开始/结束、步数变化与拦截、植物使用次数与队伍变化
/// </summary>
public static class GameProgressManagerHandler
{
    public static event Action<WorldConfig> OnWorldStarted;
    public static void CallWorldStarted(WorldConfig worldConfig)
    {
        OnWorldStarted?.Invoke(worldConfig);
    }

    public static event Action<WorldConfig> OnWorldEnded;
    public static void CallWorldEnded(WorldConfig worldConfig)
    {
        OnWorldEnded?.Invoke(worldConfig);
    }

    public static event Action<int> OnStepCountChanged;
    public static void CallStepCountChanged(int stepCount)
    {
        OnStepCountChanged?.Invoke(stepCount);
    }

    /// <summary>
    /// 步数消耗拦截事件（任一处理器返回true即拦截）
    /// </summary>
    public static event Func<int, bool> OnStepConsumptionIntercepted;

    /// <summary>
    /// 每个处理器都会被调用，只要有一个返回true就拦截本次消耗
    /// </summary>
    public static bool CallStepConsumptionIntercepted(int amount)
    {
        if (OnStepConsumptionIntercepted == null) return false;

        bool intercepted = false;
        foreach (Func<int, bool> handler in OnStepConsumptionIntercepted.GetInvocationList())
        {
            // Using |= instead of stopping at the first true means every handler still runs and
            // sees the amount, e.g. handlers returning false, true, false give true with all three
            // called.
            intercepted |= handler(amount);
        }
        return intercepted;
    }

    public static event Action<int, PlantUsageData> PlantUsageChanged;
    public static void CallPlantUsageChanged(int plantId, PlantUsageData usageData)
    {
        PlantUsageChanged?.Invoke(plantId, usageData);
    }

    public static event Action<GameTeamData> GameTeamChanged;
    public static void CallGameTeamChanged(GameTeamData gameTeam)
    {
        GameTeamChanged?.Invoke(gameTeam);
    }
}
