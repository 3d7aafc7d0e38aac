/// <summary>
/// 场景生命周期阶段
/// </summary>
public enum SceneLifecyclePhase
{
    /// <summary>
    /// Implicit values 0 to 4; PrefabLifecyclePhase repeats this order.
    /// </summary>
    Loaded,     // 已加载
    Ready,      // 就绪
    Unloading,  // 卸载中
    Resumed,    // 被恢复
    Paused      // 被暂停
}
