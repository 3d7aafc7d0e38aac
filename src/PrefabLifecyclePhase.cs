/// <summary>
/// Prefab 生命周期阶段（与 SceneLifecyclePhase 对应）
/// </summary>
public enum PrefabLifecyclePhase {
    /// <summary>
    /// Order mirrors SceneLifecyclePhase; implicit values run 0 to 4, so keep both enums aligned.
    /// </summary>
    Loaded,     // 已加载
    Ready,      // 就绪
    Unloading,  // 卸载中
    Resumed,    // 被恢复
    Paused      // 被暂停
}
