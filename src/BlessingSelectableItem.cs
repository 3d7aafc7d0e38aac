/// <summary>
/// 将祝福包装为可选择项，供卡片展示（可指定以强化版本展示）。
/// </summary>
public class BlessingSelectableItem : ISelectableItem
{
    private readonly BlessingSO blessing;

    public bool ShowAsEnhanced { get; }

    /// <summary>
    /// The id and the display name both use BlessingName; a null blessing gives empty strings
    /// instead of throwing.
    /// </summary>
    public string ItemId => blessing != null ? blessing.BlessingName : string.Empty;

    public string DisplayName => blessing != null ? blessing.BlessingName : string.Empty;

    public BlessingSelectableItem(BlessingSO blessing, bool showAsEnhanced)
    {
        this.blessing = blessing;
        ShowAsEnhanced = showAsEnhanced;
    }

    /// <summary>
    /// Returns the BlessingSO itself, which callers cast back when the item is not a
    /// BlessingSelectableItem.
    /// </summary>
    public object GetItemData()
    {
        return blessing;
    }

    public BlessingSO GetBlessing()
    {
        return blessing;
    }
}
