/// <summary>
/// 选择界面的会话状态统一管理
/// 集中管理重置次数、轮次、确认进行中等状态，避免状态分散
/// </summary>
public class SelectionSessionState
{
    /// <summary>
    /// 选择会话是否处于激活状态
    /// </summary>
    public bool IsActive { get; set; } = false;
    
    /// <summary>
    /// 确认操作是否正在进行中（防止重复点击）
    /// </summary>
    public bool IsConfirmInProgress { get; set; } = false;
    
    // ========== 轮次管理 ==========
    
    /// <summary>
    /// 总轮次数（初始化时确定）
    /// </summary>
    public int RoundsTotal { get; set; } = 0;
    
    /// <summary>
    /// 剩余轮次数（动态减少）
    /// </summary>
    public int RoundsRemaining { get; set; } = 0;
    
    /// <summary>
    /// 是否正在进行多轮选择（至少需要2轮才开始多轮模式）
    /// </summary>
    public bool IsMultiSelecting => RoundsTotal > 1;

    // ========== 重置管理 ==========
    
    /// <summary>
    /// 总重置次数（每次选择开始时通过GetResetCount()决定）
    /// </summary>
    public int ResetCountTotal { get; set; } = 1;
    
    /// <summary>
    /// 剩余重置次数（每次重置后减1）
    /// </summary>
    public int ResetCountRemaining { get; set; } = 1;
    
    /// <summary>
    /// 是否还能进行重置操作
    /// </summary>
    public bool CanReset => ResetCountRemaining > 0;
}
