/*
 * Static hub of global events for the Aha moment, mark stacking and mask hits. Game code raises
 * each event through its Call method, and listeners subscribe to the matching event. Because the
 * events are static, a subscriber stays referenced until it unsubscribes itself.
 */
using System;

/// <summary>
/// 欢愉命途事件中心（静态类）：阿哈时刻开始/结束、阿哈印记叠层、阿哈面具命中敌人
/// </summary>
public static class ElationEventHandler
{
    /// <summary>
    /// 阿哈时刻开始
    /// </summary>
    public static event Action OnAhaMomentBegin;
    public static void CallAhaMomentBegin()
    {
        // The null-conditional call makes raising a no-op when nobody has subscribed; handlers run
        // synchronously, in subscription order.
        OnAhaMomentBegin?.Invoke();
    }

    /// <summary>
    /// 阿哈时刻结束
    /// </summary>
    public static event Action OnAhaMomentEnd;
    public static void CallAhaMomentEnd()
    {
        OnAhaMomentEnd?.Invoke();
    }

    /// <summary>
    /// 阿哈印记叠层变化（目标，当前层数）
    /// </summary>
    public static event Action<Entity, int> OnAhaMarkStacked;
    public static void CallAhaMarkStacked(Entity target, int stacks)
    {
        OnAhaMarkStacked?.Invoke(target, stacks);
    }

    /// <summary>
    /// 阿哈面具命中敌人（面具，目标，本次造成的伤害）
    /// </summary>
    public static event Action<AhaMask, Entity, float> OnAhaMaskHitEnemy;
    public static void CallAhaMaskHitEnemy(AhaMask mask, Entity target, float damage)
    {
        OnAhaMaskHitEnemy?.Invoke(mask, target, damage);
    }
}
