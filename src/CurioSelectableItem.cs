/// <summary>
/// 将奇物包装为可选择项，供奇物卡片展示。
/// </summary>
public class CurioSelectableItem : ISelectableItem
{
    private readonly CurioSO curio;

    /// <summary>
    /// Both ItemId and DisplayName are the curio's CurioName, or an empty string when the wrapped
    /// curio is null.
    /// </summary>
    public string ItemId => curio != null ? curio.CurioName : string.Empty;

    public string DisplayName => curio != null ? curio.CurioName : string.Empty;

    public CurioSelectableItem(CurioSO curio)
    {
        this.curio = curio;
    }

    public object GetItemData()
    {
        // Returns the CurioSO itself as an object. GetCurio returns the same curio with its type.
        return curio;
    }

    public CurioSO GetCurio()
    {
        return curio;
    }
}
