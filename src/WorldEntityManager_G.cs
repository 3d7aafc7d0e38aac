/*
 * Spawns entity objects from the pool by config, records them in a list and a per-type dictionary,
 * and switches them all on or off or clears them in bulk. Awake creates an empty list for every
 * WorldEntityType_G value. RegisterEntity and UnregisterEntity index those lists without checks,
 * so Awake must run before either. SpawnEntity registers only while trackEntities is on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 世界实体管理器 - 负责实体的生成、对象池管理和全局控制
/// 通过实体数据库统一管理所有实体
/// </summary>
public class WorldEntityManager_G : Singleton<WorldEntityManager_G>
{
    [Header("实体数据库")]
    [SerializeField] private WorldEntityDatabase_G entityDatabase;

    [Header("实体追踪")]
    [SerializeField] private bool trackEntities = true;

    [Header("调试信息")]
    [SerializeField] private bool showDebugInfo = false;

    /// <summary>
    /// Every tracked entity, kept in step with entitiesByType by RegisterEntity, UnregisterEntity
    /// and ClearAllEntities.
    /// </summary>
    private List<WorldEntity_G> activeEntities = new List<WorldEntity_G>();
    private Dictionary<WorldEntityType_G, List<WorldEntity_G>> entitiesByType = new Dictionary<WorldEntityType_G, List<WorldEntity_G>>();

    protected override void Awake()
    {
        base.Awake();

        // 初始化分类列表
        foreach (WorldEntityType_G type in System.Enum.GetValues(typeof(WorldEntityType_G)))
        {
            entitiesByType[type] = new List<WorldEntity_G>();
        }

        // 验证数据库
        ValidateDatabase();
    }

    /// <summary>
    /// 验证数据库配置
    /// </summary>
    private void ValidateDatabase()
    {
        if (entityDatabase == null)
        {
            return;
        }

        entityDatabase.ValidateDatabase(out string error);
    }

    /// <summary>
    /// 停止所有实体活动并重置仇恨
    /// </summary>
    public void StopAllEntities()
    {
        // Skips destroyed entries without pruning them; GetActiveEntities does the pruning.
        foreach (var entity in activeEntities)
        {
            if (entity != null)
            {
                entity.SetActivity(false);
            }
        }
        
        if (showDebugInfo)
        {
            Debug.Log("[WorldEntityManager] 所有实体已停止活动并重置仇恨。");
        }
    }

    /// <summary>
    /// 开启所有实体活动
    /// </summary>
    public void StartAllEntities()
    {
        foreach (var entity in activeEntities)
        {
            if (entity == null) continue;

            entity.SetActivity(true);
        }
        
        if (showDebugInfo)
        {
            Debug.Log("[WorldEntityManager] 所有实体已开启活动。");
        }
    }

    /// <summary>
    /// 从配置生成实体
    /// </summary>
    public GameObject SpawnEntity(WorldEntitySO config, Vector3 position, EntityDirection_G direction = EntityDirection_G.Right)
    {
        if (config == null || string.IsNullOrEmpty(config.poolName))
        {
            return null;
        }

        // A null from the pool ends the spawn with null, and nothing is positioned or registered.
        GameObject entityObj = PoolHelper.Get(config.poolName);
        if (entityObj == null)
        {
            return null;
        }

        // 设置位置
        entityObj.transform.position = position;

        // 获取组件并初始化
        WorldEntity_G entity = entityObj.GetComponent<WorldEntity_G>();
        // Objects without WorldEntity_G are still placed and returned but are neither given a
        // direction nor tracked.
        if (entity != null) entity.SetDirection(direction);
        if (entity != null && trackEntities)
        {
            RegisterEntity(entity);
        }

        return entityObj;
    }

    /// <summary>
    /// 注册实体
    /// </summary>
    public void RegisterEntity(WorldEntity_G entity)
    {
        if (entity == null || activeEntities.Contains(entity)) return;

        activeEntities.Add(entity);

        WorldEntityType_G type = entity.GetEntityType();
        // UnregisterEntity removes from the list for the type it reads at that moment, so the
        // entity is found there only if its type is the same as when it was registered.
        if (!entitiesByType[type].Contains(entity))
        {
            entitiesByType[type].Add(entity);
        }
    }

    /// <summary>
    /// 取消注册实体
    /// </summary>
    public void UnregisterEntity(WorldEntity_G entity)
    {
        if (entity == null) return;

        activeEntities.Remove(entity);
        entitiesByType[entity.GetEntityType()].Remove(entity);
    }

    /// <summary>
    /// 获取所有存活实体
    /// </summary>
    public List<WorldEntity_G> GetActiveEntities()
    {
        // Destroyed Unity objects compare equal to null, so this prunes them from the list before
        // handing out a copy.
        activeEntities.RemoveAll(e => e == null);
        return new List<WorldEntity_G>(activeEntities);
    }

    /// <summary>
    /// 清除所有实体
    /// </summary>
    public void ClearAllEntities()
    {
        // 创建副本以避免在遍历时修改集合
        var entitiesToClear = activeEntities.ToList();
        
        foreach (var entity in entitiesToClear)
        {
            if (entity == null) continue;

            // Entities whose config has a pool name go back to that pool; all others are destroyed
            // outright.
            WorldEntitySO config = entity.GetConfig();
            if (config != null && !string.IsNullOrEmpty(config.poolName))
            {
                PoolHelper.Return(config.poolName, entity.gameObject);
            }
            else
            {
                Destroy(entity.gameObject);
            }
        }

        // Both tracking structures are emptied after the loop, so nothing from the snapshot stays
        // registered.
        activeEntities.Clear();
        foreach (var list in entitiesByType.Values)
        {
            list.Clear();
        }

    }

}
