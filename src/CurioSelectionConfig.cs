/// <summary>
/// 奇物选择会话配置：每轮卡片数量，以及是否限定奇物类型（不限定时每轮随机一种类型）。
/// </summary>
public class CurioSelectionConfig : ISelectionConfig
{
    public int Count;
    /// <summary>
    /// Null means no fixed type, and CurioSelectionProvider then rolls Positive or Negative for
    /// each round.
    /// </summary>
    public CurioType? SpecificType;

    public CurioSelectionConfig(int count, CurioType? specificType = null)
    {
        Count = count;
        SpecificType = specificType;
    }

    public string GetDescription()
    {
        if (SpecificType.HasValue)
        {
            // Any value other than Positive is labelled negative. For example, a count of 3 with
            // Positive gives "正面奇物 x3".
            string typeText = SpecificType.Value == CurioType.Positive ? "正面" : "负面";
            return $"{typeText}奇物 x{Count}";
        }
        return $"随机奇物 x{Count}";
    }

    public int GetItemCount()
    {
        return Count;
    }
}
