using System;

/// <summary>
/// 设置项基础特性类
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public abstract class SettingAttribute : Attribute
{
    /// <summary>
    /// Base marker for settings fields; subclasses add the widget data a settings UI needs.
    /// </summary>
    public string displayName;
    public string description;

    /// <summary>
    /// 排序顺序（值越小越靠前）
    /// </summary>
    public int order;

    /// <summary>
    /// Protected so that only the dropdown, slider and toggle markers go on fields; description
    /// defaults to empty and order to 0.
    /// </summary>
    protected SettingAttribute(string displayName, string description = "", int order = 0)
    {
        this.displayName = displayName;
        this.description = description;
        this.order = order;
    }
}

/// <summary>
/// 下拉框设置特性
/// </summary>
public class DropdownSettingAttribute : SettingAttribute
{
    /// <summary>
    /// 选项列表（显示文本）
    /// </summary>
    public string[] options;

    /// <summary>
    /// options holds display text only; the field's value is not tied to it by anything in this
    /// attribute.
    /// </summary>
    public DropdownSettingAttribute(string displayName, string[] options, string description = "", int order = 0)
        : base(displayName, description, order)
    {
        this.options = options;
    }
}

/// <summary>
/// 滑动条设置特性
/// </summary>
public class SliderSettingAttribute : SettingAttribute
{
    public float minValue;
    public float maxValue;
    public bool wholeNumbers;

    /// <summary>
    /// wholeNumbers restricts the slider to integer steps; minValue is assumed to be no greater
    /// than maxValue.
    /// </summary>
    public SliderSettingAttribute(string displayName, float minValue, float maxValue, bool wholeNumbers = false, string description = "", int order = 0)
        : base(displayName, description, order)
    {
        this.minValue = minValue;
        this.maxValue = maxValue;
        this.wholeNumbers = wholeNumbers;
    }
}

/// <summary>
/// 设置分组特性
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class SettingGroupAttribute : Attribute
{
    public string groupName;

    /// <summary>
    /// Groups setting fields under one heading by name; it is separate from SettingAttribute, so a
    /// field can carry both.
    /// </summary>
    public SettingGroupAttribute(string groupName)
    {
        this.groupName = groupName;
    }
}
