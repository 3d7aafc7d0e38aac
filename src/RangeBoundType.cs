/// <summary>
/// 区间边界类型（开区间或闭区间）
/// </summary>
public enum RangeBoundType
{
    /// <summary>
    /// 开区间，不包含边界值
    /// </summary>
    Open,
    
    /// <summary>
    /// 闭区间，包含边界值
    /// </summary>
    Closed
}
