/// <summary>
/// 后缀模式枚举
/// </summary>
public enum SuffixMode
{
    /// <summary>
    /// 无后缀
    /// </summary>
    None,

    /// <summary>
    /// GUID 后缀
    /// </summary>
    GUID
}
