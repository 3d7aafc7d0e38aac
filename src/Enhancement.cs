using UnityEngine;
using System;

/// <summary>
/// Enhancement系统核心基类
/// 所有增强效果都继承自此类
/// </summary>
[System.Serializable]
public abstract class Enhancement
{
    public string enhancementName;
    public string description;
    
    /// <summary>
    /// 是否永久（true=永久存在, false=临时Enhancement）
    /// </summary>
    public bool isPermanent;
    
    /// <summary>
    /// 激活Enhancement（开始监听事件并修改属性）
    /// </summary>
    public abstract void Activate();
    
    /// <summary>
    /// 停用Enhancement（取消监听并撤销属性修改）
    /// </summary>
    public abstract void Deactivate();
    
    /// <summary>
    /// 构造函数：从SO模板创建
    /// </summary>
    protected Enhancement(EnhancementSO template)
    {
        enhancementName = template.enhancementName;
        description = template.description;
        isPermanent = template.isPermanent;
        // Each instance gets a fresh id, so two enhancements built from the same template are
        // still told apart.
        uniqueId = System.Guid.NewGuid().ToString();
    }
    
    /// <summary>
    /// 获取Enhancement的唯一标识符
    /// </summary>
    public string GetUniqueId()
    {
        return uniqueId;
    }

    protected string uniqueId;
}
