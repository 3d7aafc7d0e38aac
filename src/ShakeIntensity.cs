/// <summary>
/// Backed by int with None at 0, so strength grows with the value.
/// </summary>
public enum ShakeIntensity : int {
    None = 0,      // 无震动
    Tiny = 1,      // 小震动
    Small = 2,     // 中小震动
    Medium = 3,    // 中震动
    Big = 4,       // 大震动
    Huge = 5       // 巨大震动
}
