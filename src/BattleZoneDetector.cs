/*
 * Polls live zombie entities at a fixed interval. When any of them stands inside an axis-aligned
 * world-space rectangle, it calls BattleManager.ForceBattleFail once and stops checking. Enabling
 * the component re-arms the check and restarts the timer; disabling it stops polling.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 战斗区域检测器 - 检测僵尸是否进入失败区域
/// </summary>
public class BattleZoneDetector : MonoBehaviour
{
    [Header("失败区域配置（世界坐标）")]
    public Vector2 failZoneMin = new Vector2(-15f, -10f);
    public Vector2 failZoneMax = new Vector2(-10f, 10f);

    [Header("检测设置")]
    public float checkInterval = 0.2f;  // 每0.2秒检测一次，性能更好
    /// <summary>
    /// TriggerBattleFail clears this flag, so one breach causes one failure until OnEnable runs
    /// again.
    /// </summary>
    public bool isEnabled;
    private float timer;

    private void OnEnable()
    {
        isEnabled = true;
        timer = 0;
    }

    private void OnDisable()
    {
        isEnabled = false;
    }

    private void Update()
    {
        if (!isEnabled)
            return;
        
        timer += Time.deltaTime;
        if (timer < checkInterval)
            return;
        
        timer = 0;
        CheckZombiesInFailZone();
    }

    /// <summary>
    /// 检查是否有僵尸进入失败区域
    /// </summary>
    private void CheckZombiesInFailZone()
    {
        var entityManager = EntityManager.Instance;
        if (entityManager == null) return;
        
        // 复制列表避免遍历时修改
        List<Entity> entities = ListPool<Entity>.Get();
        try
        {
            foreach (var entity in entityManager.GetEntitiesUnsafe())
            {
                entities.Add(entity);
            }
            
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                if (entity == null) continue;
            
                // 只检测存活的僵尸
                if (entity.IsDead) continue;
                if (entity.CurrentFaction != Faction.Zombie) continue;
            
                // 检查位置是否在失败区域内
                Vector3 pos = entity.transform.position;
                if (IsInFailZone(pos))
                {
                    Debug.Log($"[BattleZoneDetector] 僵尸 {entity.name} 进入失败区域，触发战斗失败");
                    TriggerBattleFail();
                    return;  // 一个僵尸进入就触发，无需继续检测
                }
            }
        }
        finally
        {
            ListPool<Entity>.Release(entities);
        }
    }

    /// <summary>
    /// 判断位置是否在失败区域内
    /// </summary>
    private bool IsInFailZone(Vector3 position)
    {
        // Bounds are inclusive on all sides. With the default zone, (-12, 3) is inside and (-9.9,
        // 3) is outside; z is ignored.
        return position.x >= failZoneMin.x && position.x <= failZoneMax.x &&
               position.y >= failZoneMin.y && position.y <= failZoneMax.y;
    }

    /// <summary>
    /// 触发战斗失败
    /// </summary>
    private void TriggerBattleFail()
    {
        isEnabled = false;  // 防止重复触发
        
        // 通过战斗管理器触发战斗失败
        if (BattleManager.Instance != null)
        {
            BattleManager.Instance.ForceBattleFail();
        }
    }
}
