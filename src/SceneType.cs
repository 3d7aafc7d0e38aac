/// <summary>
/// 场景类型枚举
/// </summary>
public enum SceneType
{
    /// <summary>
    /// 完整场景
    /// </summary>
    Scene,

    /// <summary>
    /// Prefab 场景
    /// </summary>
    Prefab
}
