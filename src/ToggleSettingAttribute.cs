/// <summary>
/// 开关设置特性
/// 标记bool设置项，设置界面以“关闭/开启”下拉框显示
/// </summary>
public class ToggleSettingAttribute : SettingAttribute
{
    /// <summary>
    /// Passes the name, description and order unchanged to the base attribute and adds no state of
    /// its own.
    /// </summary>
    public ToggleSettingAttribute(string displayName, string description = "", int order = 0)
        : base(displayName, description, order)
    {
    }
}
