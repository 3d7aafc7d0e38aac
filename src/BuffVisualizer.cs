/*
 * Shows one icon for each buff on a single entity. It listens to the global buff-applied and
 * buff-removed events and ignores any entity other than targetEntity. Each spawned icon is stored
 * under its Buff instance so that removal can find and destroy the matching icon.
 */
using UnityEngine;

public class BuffVisualizer : MonoBehaviour
{
    // 这是一个"和EnemyEntity里的Buff列表关联的UI显示器"
    public Entity targetEntity;
    public GameObject buffIconPrefab;
    public Transform buffContainer;

    /// <summary>
    /// Keys compare by reference because Buff defines no equality of its own, so a removal only
    /// matches the exact Buff object that was passed when the buff was applied.
    /// </summary>
    private System.Collections.Generic.Dictionary<Buff, GameObject> buffIcons = new System.Collections.Generic.Dictionary<Buff, GameObject>();

    private void Start()
    {
        if (targetEntity == null)
        {
            targetEntity = GetComponent<Entity>();
        }

        EventHandler.BuffAppliedEvent += OnBuffApplied;
        EventHandler.BuffRemovedEvent += OnBuffRemoved;
    }

    private void OnDestroy()
    {
        // Unsubscribing is needed because the events are static and would otherwise keep calling
        // this component after it is destroyed.
        EventHandler.BuffAppliedEvent -= OnBuffApplied;
        EventHandler.BuffRemovedEvent -= OnBuffRemoved;
    }

    private void OnBuffApplied(Entity entity, Buff buff)
    {
        if (entity != targetEntity) return;
        if (buffIconPrefab != null && buffContainer != null)
        {
            GameObject icon = Instantiate(buffIconPrefab, buffContainer);
            buffIcons[buff] = icon;
        }
    }

    private void OnBuffRemoved(Entity entity, Buff buff)
    {
        if (entity != targetEntity) return;
        if (buffIcons.ContainsKey(buff))
        {
            Destroy(buffIcons[buff]);
            buffIcons.Remove(buff);
        }
    }

    private void Update()
    {
        if (targetEntity == null) return;
    }
}
