/*
 * Tracks registered entities and periodically force-kills any that leave a world-space rectangle.
 * Update adds frame time to a timer; once the timer reaches checkInterval it resets to zero, so
 * time beyond the interval is dropped, and the set is scanned. Entities enter and leave through
 * Register and Unregister, and the scan also drops entries that now compare equal to null.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityManager : Singleton<EntityManager>
{
    [Header("活动范围（世界坐标）")]
    public Vector2 minWorldPos = new Vector2(-50f, -20f);
    public Vector2 maxWorldPos = new Vector2(50f, 20f);
    
    [Header("检测设置")]
    [Tooltip("每多少秒检测一次，降低性能消耗")]
    public float checkInterval = 0.5f;
    
    private readonly HashSet<Entity> entities = new();
    private float timer;
    
    private void Update()
    {
        timer += Time.deltaTime;
        if (timer < checkInterval) return;
        timer = 0;
        
        CheckEntities();
    }
    
    public void Register(Entity entity)
    {
        if (entity != null)
            entities.Add(entity);
    }
    
    public void Unregister(Entity entity)
    {
        if (entity != null)
            entities.Remove(entity);
    }
    
    private void CheckEntities()
    {
        if (entities.Count == 0) return;
        
        // Removals are gathered first and applied afterwards, because removing from a HashSet
        // while enumerating it throws. The pooled list avoids allocating a new list on each check.
        var toRemove = ListPool<Entity>.Get();

        foreach (var entity in entities)
        {
            if (entity == null)
            {
                toRemove.Add(entity);
                continue;
            }
            
            // 直接用世界坐标判断
            var pos = entity.transform.position;
            // Edges are inclusive: with the defaults, x = 50 stays and x = 50.1 is killed.
            if (pos.x < minWorldPos.x || pos.x > maxWorldPos.x ||
                pos.y < minWorldPos.y || pos.y > maxWorldPos.y)
            {
                toRemove.Add(entity);
            }
        }
        
        for (var i = 0; i < toRemove.Count; i++)
            ClearEntity(toRemove[i]);
        
        ListPool<Entity>.Release(toRemove);
    }

    private void ClearEntity(Entity entity)
    {
        if (entity == null)
        {
            entities.Remove(entity);
            return;
        }
        entities.Remove(entity);
        entity.ForceKill();
    }

    public IEnumerable<Entity> GetEntitiesUnsafe()
    {
        return entities;
    }
}
