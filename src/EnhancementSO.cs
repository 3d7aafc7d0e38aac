/*
 * Base asset for enhancements: editor-set name, description and permanence, plus a factory that
 * builds the runtime Enhancement from this template.
 */
using UnityEngine;

/// <summary>
/// 增强效果 - ScriptableObject模板
/// 配置数值，作为Asset保存
/// </summary>
public abstract class EnhancementSO : ScriptableObject
{
    [Header("基本配置")]
    public string enhancementName;
    [TextArea(3, 5)]
    public string description;
    public bool isPermanent;
    
    public abstract Enhancement CreateInstance();
}
