/*
 * Serializable inspector entry linking a tab type to its toggle and content panel.
 */
using System;
using UnityEngine;

/// <summary>
/// 单个标签页配置
/// </summary>
[Serializable]
public class TabConfig
{
    [HeaderAttribute("标签页类型")] public GenreBuffTabType tabType;
    [HeaderAttribute("UI组件")] public ImageToggle toggle;
    public GameObject contentPanel;
}
