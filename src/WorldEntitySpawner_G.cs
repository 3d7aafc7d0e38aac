/*
 * Places one entity from a config at this object's position plus an offset, on Start when enabled
 * or on demand. When a WorldEntityManager_G instance exists, the spawn goes through it, which also
 * sets direction and tracking. Otherwise the object comes straight from the pool and is only
 * positioned. The last spawned object is kept so DespawnEntity can return it to the config's pool.
 */
using UnityEngine;

/// <summary>
/// 世界实体生成器 - 用于预设位置生成实体
/// </summary>
public class WorldEntitySpawner_G : MonoBehaviour
{
    [Header("生成配置")]
    [SerializeField] private WorldEntitySO entityConfig;

    [Header("生成设置")]
    [Tooltip("游戏开始时自动生成")]
    [SerializeField] private bool spawnOnStart = true;

    [Tooltip("初始朝向")]
    [SerializeField] private EntityDirection_G initialDirection = EntityDirection_G.Right;

    [Tooltip("生成位置偏移")]
    [SerializeField] private Vector3 spawnOffset = Vector3.zero;

    /// <summary>
    /// Holds only the latest spawn; calling SpawnEntity again replaces the reference.
    /// </summary>
    private GameObject spawnedEntity;

    void Start()
    {
        if (spawnOnStart)
        {
            SpawnEntity();
        }
    }

    /// <summary>
    /// 手动生成实体
    /// </summary>
    [ContextMenu("生成实体")]
    public GameObject SpawnEntity()
    {
        if (entityConfig == null)
        {
            Debug.LogError($"[WorldEntitySpawner_G] {gameObject.name} 缺少实体配置！");
            return null;
        }

        Vector3 spawnPos = transform.position + spawnOffset;

        // 通过WorldEntityManager生成
        if (WorldEntityManager_G.Instance != null)
        {
            spawnedEntity = WorldEntityManager_G.Instance.SpawnEntity(entityConfig, spawnPos, initialDirection);
        }
        else
        {
            // 备用方案：直接从对象池获取
            spawnedEntity = PoolHelper.Get(entityConfig.poolName);
            // This path sets neither direction nor tracking.
            if (spawnedEntity != null)
            {
                spawnedEntity.transform.position = spawnPos;
            }
        }

        return spawnedEntity;
    }

    /// <summary>
    /// 销毁生成的实体
    /// </summary>
    public void DespawnEntity()
    {
        if (spawnedEntity != null)
        {
            PoolHelper.Return(entityConfig.poolName, spawnedEntity);
            spawnedEntity = null;
        }
    }

    private void OnDrawGizmos()
    {
        if (entityConfig == null) return;

        Vector3 spawnPos = transform.position + spawnOffset;

        // 绘制生成点
        Gizmos.color = entityConfig.entityType == WorldEntityType_G.Hostile ? Color.red : Color.green;
        Gizmos.DrawWireSphere(spawnPos, 0.5f);

        // 绘制图标
        if (entityConfig.entityIcon != null)
        {
            // The sprite's name is passed as an icon file name, which Unity looks up in the Gizmos
            // folder.
            Gizmos.DrawIcon(spawnPos, entityConfig.entityIcon.name, true);
        }

        // 绘制方向箭头
        Vector3 direction = initialDirection == EntityDirection_G.Right ? Vector3.right : Vector3.left;
        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(spawnPos, direction * 1f);
    }
}
