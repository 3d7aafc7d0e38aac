/*
 * Picks one EventSO from a weighted pool and starts it through EventManager, either on Start when
 * triggerOnStart is set or whenever TriggerRandomEvent is called; the pool can be changed at
 * runtime.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 随机事件组件
/// 这是一个可附加在事件触发器上的组件，允许配置随机事件池
/// </summary>
public class RandomEventTrigger : MonoBehaviour
{
    [Header("随机事件配置")]
    [SerializeField] private List<WeightedEvent> eventPool = new List<WeightedEvent>();

    [Header("触发设置")]
    [SerializeField] private bool triggerOnStart = false;

    /// <summary>
    /// 加权事件
    /// </summary>
    [System.Serializable]
    public class WeightedEvent
    {
        public EventSO eventSO;
        /// <summary>
        /// The range only limits Inspector edits; AddEventToPool stores any weight as given.
        /// </summary>
        [Range(0f, 100f)]
        public float weight = 1f;
        [TextArea(1, 2)]
        public string description;
    }

    /// <summary>
    /// 从加权事件池中随机选择一个事件并启动
    /// </summary>
    public void TriggerRandomEvent()
    {
        if (eventPool.Count == 0)
        {
            Debug.LogWarning("[RandomEventTrigger] 事件池为空");
            return;
        }

        // A null result, from zero total weight, starts nothing and logs nothing.
        EventSO selectedEvent = GetRandomWeightedEvent();
        if (selectedEvent != null)
        {
            Debug.Log($"[RandomEventTrigger] 触发随机事件: {selectedEvent.eventName}");
            EventManager.Instance.StartEvent(selectedEvent, null);
        }
    }

    private void Start()
    {
        if (triggerOnStart)
        {
            TriggerRandomEvent();
        }
    }

    /// <summary>
    /// 从加权池中选择一个随机事件
    /// </summary>
    private EventSO GetRandomWeightedEvent()
    {
        // 计算总权重
        float totalWeight = 0f;
        foreach (var wEvent in eventPool)
        {
            if (wEvent.eventSO != null)
            {
                totalWeight += wEvent.weight;
            }
        }

        // Entries without an event add no weight, so a pool of only null events or zero weights
        // selects nothing.
        if (totalWeight <= 0f)
        {
            return null;
        }

        // 生成随机数
        float randomValue = Random.Range(0f, totalWeight);
        float currentWeight = 0f;

        // 根据权重选择事件
        foreach (var wEvent in eventPool)
        {
            if (wEvent.eventSO == null)
                continue;

            currentWeight += wEvent.weight;
            // Walks cumulative weights: with A=1 and B=3, total 4, a roll of 2.5 passes A's 1 and
            // lands within B's 4, so B is chosen.
            if (randomValue <= currentWeight)
            {
                return wEvent.eventSO;
            }
        }

        // 兜底（理论上不会执行到这里）
        return eventPool[eventPool.Count - 1]?.eventSO;
    }

    /// <summary>
    /// 动态添加事件到事件池
    /// </summary>
    public void AddEventToPool(EventSO eventSO, float weight = 1f)
    {
        eventPool.Add(new WeightedEvent { eventSO = eventSO, weight = weight });
    }

    /// <summary>
    /// 动态移除事件从事件池
    /// </summary>
    public void RemoveEventFromPool(EventSO eventSO)
    {
        // Removes every entry that references this event, duplicates included.
        eventPool.RemoveAll(e => e.eventSO == eventSO);
    }
}
