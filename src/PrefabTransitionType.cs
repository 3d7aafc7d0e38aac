/// <summary>
/// 转场类型枚举（Prefab 转场专用）
/// </summary>
public enum PrefabTransitionType {
    /// <summary>
    /// None is 0, so a default-initialized field means no transition.
    /// </summary>
    None,           // 无转场
    BlackScreen,    // 黑屏
    Fade,           // 淡入淡出
    Shatter         // 破碎屏幕
}
