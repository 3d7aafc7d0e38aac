/*
 * Stores a list of object pool settings as an editor-created asset. Each entry holds a name,
 * prefab, capacity config, pool type, tags, category and debug options, and the asset adds a few
 * global flags. ValidateAll checks the whole list and collects readable error strings. The query
 * methods filter entries by category or tag, or gather the distinct categories and tags in use.
 * Nothing here creates pools; the data is only held and checked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 池配置ScriptableObject
/// 允许可视化编辑器管理所有对象池的配置
/// </summary>
[CreateAssetMenu(fileName = "PoolConfiguration", menuName = "对象池/池配置", order = 1)]
public class PoolConfigurationAsset : ScriptableObject
{
    /// <summary>
    /// 池配置列表
    /// </summary>
    [Header("池配置列表")]
    [Tooltip("所有池的配置数据")]
    public List<PoolConfigData> poolConfigs = new List<PoolConfigData>();

    /// <summary>
    /// 池配置数据结构
    /// </summary>
    [Serializable]
    public class PoolConfigData
    {
        /// <summary>
        /// 池的唯一名称
        /// </summary>
        [Header("基本信息")]
        [Tooltip("池的唯一名称")]
        public string poolName = "新池子";

        /// <summary>
        /// 要池化的预制体
        /// </summary>
        [Tooltip("要池化的预制体")]
        public GameObject prefab;

        /// <summary>
        /// 池的详细配置参数
        /// </summary>
        [Tooltip("池的详细配置参数")]
        [Header("池配置")]
        public ObjectPoolSystem.PoolConfig config = new ObjectPoolSystem.PoolConfig();

        /// <summary>
        /// 池的类型
        /// </summary>
        [Tooltip("池类型")]
        public PoolType poolType = PoolType.GameObject;

        /// <summary>
        /// 池的标签，用于分组
        /// </summary>
        [Header("分类")]
        [Tooltip("池的标签，用于分组管理")]
        public string[] tags = new string[0];

        /// <summary>
        /// 池所属类别
        /// </summary>
        [Tooltip("池所属类别")]
        public string category = "默认";

        /// <summary>
        /// 调试时的颜色标识
        /// </summary>
        [Tooltip("调试时的颜色标识")]
        public Color debugColor = Color.white;

        /// <summary>
        /// 是否启用调试日志
        /// </summary>
        [Header("调试")]
        [Tooltip("启用调试日志")]
        public bool enableDebugLog = false;

        /// <summary>
        /// 检查配置是否有效
        /// </summary>
        /// <returns>配置是否有效</returns>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(poolName)) return false;
            if (prefab == null) return false;
            // IsValid is lighter than ValidateAll: it does not compare initialCapacity with
            // maxCapacity, so an entry can pass here yet fail there.
            if (config.minCapacity > config.maxCapacity) return false;
            return true;
        }

        /// <summary>
        /// 获取配置摘要
        /// </summary>
        /// <returns>配置摘要字符串</returns>
        public string GetSummary()
        {
            // Capacities appear in initial/min/max order; for example a pool named Bullet with 10,
            // 5 and 50 gives Bullet [10/5/50].
            return $"{poolName} [{config.initialCapacity}/{config.minCapacity}/{config.maxCapacity}]";
        }
    }

    /// <summary>
    /// 池类型枚举
    /// </summary>
    public enum PoolType
    {
        /// <summary>
        /// GameObject对象池
        /// </summary>
        [Tooltip("GameObject对象池")]
        GameObject,

        /// <summary>
        /// Component组件池
        /// </summary>
        [Tooltip("Component组件池")]
        Component,

        /// <summary>
        /// 自定义类型池
        /// </summary>
        [Tooltip("自定义类型池")]
        Custom
    }

    /// <summary>
    /// 启用全局监控
    /// </summary>
    [Header("全局设置")]
    [Tooltip("启用全局监控（仅编辑器）")]
    public bool enableGlobalMonitoring = true;

    /// <summary>
    /// 启用全局统计
    /// </summary>
    [Tooltip("启用全局统计")]
    public bool enableGlobalStatistics = true;

    /// <summary>
    /// 全局收缩检查间隔
    /// </summary>
    [Tooltip("全局收缩检查间隔（秒）")]
    public float globalShrinkCheckInterval = 60f;

    /// <summary>
    /// 自动初始化
    /// </summary>
    [Tooltip("游戏启动时自动初始化所有池")]
    public bool autoInitializeOnStart = true;

    /// <summary>
    /// 验证所有池配置
    /// </summary>
    /// <returns>验证结果和错误信息</returns>
    public (bool isValid, List<string> errors) ValidateAll()
    {
        // Every problem is collected rather than stopping at the first, so the list can hold
        // several errors for one entry.
        var errors = new List<string>();

        // 检查是否有重复的池名称
        var poolNames = new HashSet<string>();
        // Empty names are left out of the duplicate check and are reported by the second loop
        // instead.
        foreach (var config in poolConfigs)
        {
            if (!string.IsNullOrEmpty(config.poolName))
            {
                // One error per repeat: a name used three times yields two messages.
                if (poolNames.Contains(config.poolName))
                {
                    errors.Add($"存在重复的池名称: {config.poolName}");
                }
                poolNames.Add(config.poolName);
            }
        }

        // 检查每个配置
        for (int i = 0; i < poolConfigs.Count; i++)
        {
            var config = poolConfigs[i];

            if (string.IsNullOrEmpty(config.poolName))
            {
                errors.Add($"配置 #{i} 缺少池名称");
            }

            if (config.prefab == null)
            {
                // An entry with no name still gets this message, with empty quotes.
                errors.Add($"池 '{config.poolName}' 缺少预制体");
            }

            if (config.config.minCapacity > config.config.maxCapacity)
            {
                errors.Add($"池 '{config.poolName}' 最小容量 > 最大容量");
            }

            // Initial above max is only reported, not corrected; initial below min is not checked.
            if (config.config.initialCapacity > config.config.maxCapacity)
            {
                errors.Add($"池 '{config.poolName}' 初始容量 > 最大容量");
            }
        }

        // isValid is true exactly when no error was added; the list is returned either way, and is
        // empty on success.
        return (errors.Count == 0, errors);
    }

    /// <summary>
    /// 按类别获取池配置
    /// </summary>
    /// <param name="category">池类别</param>
    /// <returns>池配置列表</returns>
    public List<PoolConfigData> GetConfigsByCategory(string category)
    {
        // Exact, case-sensitive match that keeps the order of poolConfigs; a null category matches
        // only entries whose category is null.
        return poolConfigs.FindAll(c => c.category == category);
    }

    /// <summary>
    /// 按标签获取池配置
    /// </summary>
    /// <param name="tag">标签</param>
    /// <returns>池配置列表</returns>
    public List<PoolConfigData> GetConfigsByTag(string tag)
    {
        // An entry matches if any one of its tags equals the given tag exactly.
        return poolConfigs.FindAll(c => Array.Exists(c.tags, t => t == tag));
    }

    /// <summary>
    /// 获取所有类别
    /// </summary>
    /// <returns>类别列表</returns>
    public HashSet<string> GetAllCategories()
    {
        var categories = new HashSet<string>();
        foreach (var config in poolConfigs)
        {
            // Null or empty categories are skipped, and the HashSet removes duplicates.
            if (!string.IsNullOrEmpty(config.category))
            {
                categories.Add(config.category);
            }
        }
        return categories;
    }

    /// <summary>
    /// 获取所有标签
    /// </summary>
    /// <returns>标签列表</returns>
    public HashSet<string> GetAllTags()
    {
        var tags = new HashSet<string>();
        foreach (var config in poolConfigs)
        {
            foreach (var tag in config.tags)
            {
                // Empty tags are skipped; a tag shared by several entries appears once.
                if (!string.IsNullOrEmpty(tag))
                {
                    tags.Add(tag);
                }
            }
        }
        return tags;
    }
}
