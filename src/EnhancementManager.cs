/*
 * Keeps the list of running Enhancement instances and pairs every list change with the matching
 * lifecycle call: adding activates, and removing deactivates. Bulk removal by type, scene cleanup
 * of non-permanent entries and singleton destruction all go through these same paths. Queries
 * return fresh lists, so callers cannot change the stored one. Context menu entries expose the
 * info dump and both cleanups in the editor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Enhancement管理器 - 管理所有活跃的Enhancement
/// </summary>
public class EnhancementManager : Singleton<EnhancementManager>
{
    #region 私有字段
    /// <summary>
    /// Holds instances in insertion order; there is no check for an instance already in the list,
    /// so the same instance can appear more than once.
    /// </summary>
    private List<Enhancement> activeEnhancements = new List<Enhancement>();
    #endregion
    
    #region Enhancement管理
    
    /// <summary>
    /// 添加Enhancement
    /// </summary>
    public Enhancement AddEnhancement(Enhancement enhancement)
    {
        if (enhancement == null)
        {
            Debug.LogError("[EnhancementManager] Enhancement为空");
            return null;
        }

        // The instance is listed before Activate runs, so it is already present while it
        // subscribes; a null argument returns null without touching the list.
        activeEnhancements.Add(enhancement);
        enhancement.Activate();
        
        Debug.Log($"[EnhancementManager] 添加Enhancement: {enhancement.enhancementName}");
        return enhancement;
    }

    /// <summary>
    /// 移除Enhancement
    /// </summary>
    public void RemoveEnhancement(Enhancement enh)
    {
        if (enh == null)
        {
            Debug.LogWarning("[EnhancementManager] 尝试移除空Enhancement");
            return;
        }

        // Only listed instances are deactivated, so an unknown enhancement is not asked to
        // unsubscribe here.
        if (!activeEnhancements.Contains(enh))
        {
            Debug.LogWarning($"[EnhancementManager] Enhancement不存在: {enh.enhancementName}");
            return;
        }

        // Deactivate runs first so the enhancement unhooks its events before it leaves the list;
        // List.Remove drops only the first matching entry.
        enh.Deactivate();
        activeEnhancements.Remove(enh);
        
        Debug.Log($"[EnhancementManager] 移除Enhancement: {enh.enhancementName}");
    }

    /// <summary>
    /// 移除所有同类型的Enhancement
    /// </summary>
    public void RemoveEnhancementsByType<T>() where T : Enhancement
    {
        // ToList takes a snapshot of the matches because RemoveEnhancement edits the list that
        // would otherwise be iterated.
        var toRemove = activeEnhancements.OfType<T>().ToList();
        foreach (var enh in toRemove)
        {
            RemoveEnhancement(enh);
        }
        
        Debug.Log($"[EnhancementManager] 移除所有类型为 {typeof(T).Name} 的Enhancement，共 {toRemove.Count} 个");
    }

    /// <summary>
    /// 清理所有Enhancement
    /// </summary>
    public void RemoveAllEnhancements()
    {
        // Works on a copy: it deactivates every entry, then clears the list in one step instead of
        // removing entries one by one.
        var toRemove = new List<Enhancement>(activeEnhancements);
        foreach (var enh in toRemove)
        {
            enh.Deactivate();
        }
        
        activeEnhancements.Clear();
        Debug.Log($"[EnhancementManager] 移除所有Enhancement，共 {toRemove.Count} 个");
    }

    /// <summary>
    /// 获取所有活跃的Enhancement
    /// </summary>
    public List<Enhancement> GetAllActiveEnhancements()
    {
        // Returns a copy, so adding to or removing from the returned list leaves the manager
        // unchanged.
        return new List<Enhancement>(activeEnhancements);
    }

    /// <summary>
    /// 根据类型获取Enhancement
    /// </summary>
    public List<T> GetEnhancementsByType<T>() where T : Enhancement
    {
        return activeEnhancements.OfType<T>().ToList();
    }

    /// <summary>
    /// 获取Enhancement数量
    /// </summary>
    public int GetActiveEnhancementCount()
    {
        return activeEnhancements.Count;
    }

    /// <summary>
    /// 检查是否有特定类型的Enhancement
    /// </summary>
    public bool HasEnhancementOfType<T>() where T : Enhancement
    {
        return activeEnhancements.OfType<T>().Any();
    }

    #endregion

    #region 调试功能

    /// <summary>
    /// 打印当前所有Enhancement信息
    /// </summary>
    public string GetEnhancementsInfo()
    {
        if (activeEnhancements.Count == 0)
        {
            return "当前没有活跃的Enhancement";
        }
        
        // Builds a header with the count, then one line per entry numbered from 1 with its name
        // and whether it is permanent.
        string info = $"活跃Enhancement数量: {activeEnhancements.Count}\n";
        for (int i = 0; i < activeEnhancements.Count; i++)
        {
            var enh = activeEnhancements[i];
            info += $"\n[{i + 1}] {enh.enhancementName}";
            info += $" - {(enh.isPermanent ? "永久" : "临时")}";
        }
        return info;
    }

    #endregion

    #region Unity方法

    /// <summary>
    /// 场景切换时清理临时Enhancement
    /// </summary>
    public void ClearTemporaryEnhancements()
    {
        // Selects only entries whose isPermanent flag is false and removes each through
        // RemoveEnhancement, so each one is deactivated.
        var toRemove = activeEnhancements.Where(e => !e.isPermanent).ToList();
        foreach (var enh in toRemove)
        {
            RemoveEnhancement(enh);
        }
        
        Debug.Log($"[EnhancementManager] 清理临时Enhancement，共 {toRemove.Count} 个");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Deactivates every remaining entry as the manager is destroyed, so enhancements drop
        // their event handlers.
        RemoveAllEnhancements();
    }

    #endregion

    #region 右键调试菜单

    [ContextMenu("显示所有Enhancement")]
    private void DebugShowAllEnhancements()
    {
        Debug.Log(GetEnhancementsInfo());
    }

    [ContextMenu("清理所有Enhancement")]
    private void DebugClearAllEnhancements()
    {
        RemoveAllEnhancements();
    }

    [ContextMenu("清理临时Enhancement")]
    private void DebugClearTemporaryEnhancements()
    {
        ClearTemporaryEnhancements();
    }

    #endregion
}
