/*
 * Runs queued events one at a time, in strict enqueue order, from a single coroutine; Priority is
 * not read anywhere here. EnqueueEvent starts ProcessQueue only when no loop is running, and
 * ProcessQueue calls Start on each event, then polls its State once per frame until it leaves
 * Running. The events drive their own completion, or it comes from CompleteCurrentEvent,
 * CancelCurrentEvent, RemoveEvent and ClearQueue, all of which act through the event's own
 * Complete or Cancel.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Collections;

public class EventQueueManager : Singleton<EventQueueManager>
{
    // 保留原有的静态实例引用，保持向后兼容
    private static EventQueueManager instance;
    public bool showDebugInfo = true;
    private Queue<IQueuedEvent> eventQueue;
    private bool isProcessing = false;
    private IQueuedEvent currentEvent;

    /// <summary>
    /// 当前正在执行的事件
    /// </summary>
    public IQueuedEvent CurrentEvent => currentEvent;

    protected override void Awake()
    {
        base.Awake();

        // Only the first instance creates eventQueue, and any later instance destroys its own
        // GameObject.
        if (instance == null)
        {
            instance = this;
            eventQueue = new Queue<IQueuedEvent>();
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    // 添加事件到队列
    public void EnqueueEvent(IQueuedEvent evt)
    {
        // Null events are dropped, so this path never adds null to the queue.
        if (evt == null) return;

        eventQueue.Enqueue(evt);

        if (showDebugInfo)
        {
            Debug.Log($"[事件队列] 添加事件: {evt.EventName} (ID: {evt.UniqueId})");
            Debug.Log($"[事件队列] 队列长度: {eventQueue.Count}, 正在处理: {isProcessing}");
        }

        // 如果当前没有在处理事件，开始处理队列
        if (!isProcessing)
        {
            // ProcessQueue sets isProcessing before its first yield, and StartCoroutine runs it up
            // to that point immediately. An enqueue made while an event runs therefore does not
            // start a second loop.
            StartCoroutine(ProcessQueue());
        }
    }

    /// <summary>
    /// 强制完成当前事件
    /// </summary>
    public void CompleteCurrentEvent()
    {
        if (currentEvent != null)
        {
            if (showDebugInfo)
            {
                Debug.Log($"[事件队列] 强制完成当前事件: {currentEvent.EventName} (ID: {currentEvent.UniqueId})");
            }
            
            // Complete acts only on a Running event, and the processing loop sees the change on
            // its next frame.
            currentEvent.Complete();
        }
    }

    /// <summary>
    /// 取消当前事件
    /// </summary>
    public void CancelCurrentEvent()
    {
        if (currentEvent != null)
        {
            if (showDebugInfo)
            {
                Debug.Log($"[事件队列] 取消当前事件: {currentEvent.EventName} (ID: {currentEvent.UniqueId})");
            }
            
            currentEvent.Cancel();
        }
    }

    // 处理事件队列
    private IEnumerator ProcessQueue()
    {
        isProcessing = true;

        if (showDebugInfo)
        {
            Debug.Log("[事件队列] 开始处理队列");
        }

        // Count is rechecked on each pass, so events enqueued while others run are picked up by
        // this same loop.
        while (eventQueue.Count > 0)
        {
            // 获取下一个事件
            currentEvent = eventQueue.Dequeue();

            if (currentEvent != null)
            {
                if (showDebugInfo)
                {
                    Debug.Log($"[事件队列] 开始执行事件: {currentEvent.EventName} (ID: {currentEvent.UniqueId}) (剩余队列: {eventQueue.Count})");
                }

                // 启动事件
                currentEvent.Start();

                // 等待事件完成
                while (currentEvent.State == EventState.Running)
                {
                    // Polls once per frame. An event that finished inside Start, or one cancelled
                    // while still queued (already Completed, so Start does nothing), never enters
                    // this wait.
                    yield return null;
                }

                if (showDebugInfo)
                {
                    Debug.Log($"[事件队列] 事件完成: {currentEvent.EventName} (ID: {currentEvent.UniqueId}) (状态: {currentEvent.State})");
                }
                
                // Cleared so CompleteCurrentEvent and RemoveEvent see no current event between
                // events.
                currentEvent = null;
            }
        }

        if (showDebugInfo)
        {
            Debug.Log("[事件队列] 所有事件处理完成");
        }
        
        isProcessing = false;
    }

    // 清空队列（紧急情况使用）
    public void ClearQueue()
    {
        if (showDebugInfo)
        {
            Debug.Log($"[事件队列] 清空队列 (清理 {eventQueue.Count} 个事件)");
        }

        // 移除所有队列中的事件
        eventQueue.Clear();

        // 取消当前事件
        if (currentEvent != null)
        {
            if (showDebugInfo)
            {
                Debug.Log($"[事件队列] 取消当前事件: {currentEvent.EventName} (ID: {currentEvent.UniqueId})");
            }
            
            // The current event is cancelled before the coroutines stop. StopAllCoroutines then
            // ends ProcessQueue and any other coroutine hosted on this object, such as DelayEvent
            // timers.
            currentEvent.Cancel();
        }

        // 停止协程和重置状态
        StopAllCoroutines();
        // Resetting these lets the next EnqueueEvent start a fresh loop.
        isProcessing = false;
        currentEvent = null;
    }

    /// <summary>
    /// 获取队列中等待的事件数量
    /// </summary>
    public int GetQueueCount()
    {
        return eventQueue.Count;
    }

    /// <summary>
    /// 检查是否正在处理事件
    /// </summary>
    public bool IsProcessing()
    {
        return isProcessing;
    }

    /// <summary>
    /// 按UniqueId查找并移除事件（如果事件还在队列中）
    /// </summary>
    /// <param name="uniqueId">事件的唯一ID</param>
    /// <returns>如果成功移除返回true，否则返回false</returns>
    public bool RemoveEvent(string uniqueId)
    {
        if (string.IsNullOrEmpty(uniqueId)) return false;

        // 1. 检查是否是当前正在执行的事件
        if (currentEvent != null && currentEvent.UniqueId == uniqueId)
        {
            // A running match is cancelled rather than removed, and the processing loop moves on
            // once it sees the state change.
            CancelCurrentEvent();
            return true;
        }

        bool removed = false;
        int originalCount = eventQueue.Count;

        if (originalCount == 0) return false;

        // Rebuilds the queue in order without the match, so [A, B, C] minus B gives [A, C]. Every
        // entry with that id is dropped if it appears more than once.
        Queue<IQueuedEvent> remainingQueue = new Queue<IQueuedEvent>(originalCount);

        // 2. 遍历队列，重建队列
        while (eventQueue.Count > 0)
        {
            IQueuedEvent evt = eventQueue.Dequeue();

            if (evt != null && evt.UniqueId == uniqueId)
            {
                removed = true;
                if (showDebugInfo)
                {
                    Debug.Log($"[事件队列] 从队列移除事件: {evt.EventName} (ID: {uniqueId})");
                }
            }
            else
            {
                remainingQueue.Enqueue(evt);
            }
        }

        eventQueue = remainingQueue;
        return removed;
    }

    /// <summary>
    /// 根据UniqueId查找事件（在队列和当前事件中查找）
    /// </summary>
    /// <param name="uniqueId">事件的唯一ID</param>
    /// <returns>找到的事件对象，未找到返回null</returns>
    private IQueuedEvent FindEventByUniqueId(string uniqueId)
    {
        // Checks the current event first, then the queue from front to back, and returns the first
        // match.
        if (string.IsNullOrEmpty(uniqueId)) return null;

        // 先检查当前事件
        if (currentEvent != null && currentEvent.UniqueId == uniqueId)
        {
            return currentEvent;
        }

        // 再检查队列中的事件
        foreach (var evt in eventQueue)
        {
            if (evt != null && evt.UniqueId == uniqueId)
            {
                return evt;
            }
        }

        return null;
    }
}
