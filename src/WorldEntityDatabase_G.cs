/*
 * Keeps the editor-maintained list of WorldEntitySO configs and answers queries over it. Lookups
 * by name, Chinese name and pool name scan the list and return the first match or null. Type
 * queries filter it into new lists. UpdateCategories refills the friendly and hostile lists from
 * the main list, and AddEntity, RemoveEntity and OnValidate each call it, so the two lists follow
 * the main one after every such change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 实体数据库 - 管理所有世界实体配置
/// </summary>
[CreateAssetMenu(fileName = "WorldEntityDatabase", menuName = "WorldEntity/World Entity Database")]
public class WorldEntityDatabase_G : ScriptableObject
{
    [Header("所有实体配置")]
    [SerializeField] private List<WorldEntitySO> allEntities = new List<WorldEntitySO>();

    [Header("分类")]
    [SerializeField] private List<WorldEntitySO> friendlyEntities = new List<WorldEntitySO>();
    [SerializeField] private List<WorldEntitySO> hostileEntities = new List<WorldEntitySO>();

    /// <summary>
    /// 获取所有实体
    /// </summary>
    public List<WorldEntitySO> GetAllEntities()
    {
        // A shallow copy, so callers can add or remove items without changing the database.
        return new List<WorldEntitySO>(allEntities);
    }

    /// <summary>
    /// 按名称查找实体
    /// </summary>
    public WorldEntitySO GetEntityByName(string entityName)
    {
        return allEntities.FirstOrDefault(e => e.entityName == entityName);
    }

    /// <summary>
    /// 按中文名称查找实体
    /// </summary>
    public WorldEntitySO GetEntityByNameCN(string entityNameCN)
    {
        return allEntities.FirstOrDefault(e => e.entityNameCN == entityNameCN);
    }

    /// <summary>
    /// 按对象池名称查找实体
    /// </summary>
    public WorldEntitySO GetEntityByPoolName(string poolName)
    {
        return allEntities.FirstOrDefault(e => e.poolName == poolName);
    }

    /// <summary>
    /// 按类型获取实体
    /// </summary>
    public List<WorldEntitySO> GetEntitiesByType(WorldEntityType_G type)
    {
        return allEntities.Where(e => e.entityType == type).ToList();
    }

    /// <summary>
    /// 获取友善实体
    /// </summary>
    public List<WorldEntitySO> GetFriendlyEntities()
    {
        // Filters allEntities on each call rather than reading the cached friendlyEntities list.
        return GetEntitiesByType(WorldEntityType_G.Friendly);
    }

    /// <summary>
    /// 获取敌对实体
    /// </summary>
    public List<WorldEntitySO> GetHostileEntities()
    {
        return GetEntitiesByType(WorldEntityType_G.Hostile);
    }

    /// <summary>
    /// 添加实体到数据库
    /// </summary>
    public void AddEntity(WorldEntitySO entity)
    {
        // Null input or an asset already in the list leaves the database unchanged.
        if (entity == null || allEntities.Contains(entity)) return;

        allEntities.Add(entity);
        UpdateCategories();
    }

    /// <summary>
    /// 从数据库移除实体
    /// </summary>
    public void RemoveEntity(WorldEntitySO entity)
    {
        if (entity == null) return;

        // Removing an absent entity leaves the list as it was but still rebuilds the categories.
        allEntities.Remove(entity);
        UpdateCategories();
    }

    /// <summary>
    /// 更新分类列表
    /// </summary>
    public void UpdateCategories()
    {
        friendlyEntities.Clear();
        hostileEntities.Clear();

        foreach (var entity in allEntities)
        {
            if (entity == null) continue;

            // Entities of any other type go into neither list.
            if (entity.entityType == WorldEntityType_G.Friendly)
            {
                friendlyEntities.Add(entity);
            }
            else if (entity.entityType == WorldEntityType_G.Hostile)
            {
                hostileEntities.Add(entity);
            }
        }
    }

    /// <summary>
    /// 验证数据库配置
    /// </summary>
    public bool ValidateDatabase(out string errorMessage)
    {
        // Checks run in a fixed order and stop at the first failure, so the message names one kind
        // of problem: duplicate entity names, then duplicate non-empty pool names, then null
        // entries. Nulls are filtered out of the first two checks and are reported only by the
        // last.
        errorMessage = string.Empty;

        // 检查名称重复
        var duplicateNames = allEntities
            .Where(e => e != null)
            .GroupBy(e => e.entityName)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key)
            .ToList();

        if (duplicateNames.Count > 0)
        {
            errorMessage = $"发现重复的实体名称: {string.Join(", ", duplicateNames)}";
            return false;
        }

        // 检查对象池名称重复
        var duplicatePoolNames = allEntities
            .Where(e => e != null && !string.IsNullOrEmpty(e.poolName))
            .GroupBy(e => e.poolName)
            .Where(g => g.Count() > 1)
            .Select(g => g.Key)
            .ToList();

        if (duplicatePoolNames.Count > 0)
        {
            errorMessage = $"发现重复的对象池名称: {string.Join(", ", duplicatePoolNames)}";
            return false;
        }

        // 检查空引用
        if (allEntities.Any(e => e == null))
        {
            errorMessage = "数据库中存在空的实体配置！";
            return false;
        }

        return true;
    }

    /// <summary>
    /// 获取实体统计信息
    /// </summary>
    public string GetStatistics()
    {
        int total = allEntities.Count;
        // Counts come from the type filter over allEntities, so entries of other types add only to
        // the total; 5 entries with 2 friendly and 2 hostile show a total of 5.
        int friendly = GetFriendlyEntities().Count;
        int hostile = GetHostileEntities().Count;

        return $"总计: {total} | 友善: {friendly} | 敌对: {hostile}";
    }

    private void OnValidate()
    {
        UpdateCategories();
    }
}
