/*
 * Gives every queued event a one-way lifecycle of Waiting, Running and Completed, plus a
 * string-keyed property bag that subclasses fill in their constructors. Start, Complete and Cancel
 * each set State first, then log, raise the public event and call the matching protected hook.
 * Because of that order, a subclass can call Complete from inside OnEventStart and the Running
 * check passes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// 基础事件类
public abstract class BaseQueuedEvent : IQueuedEvent
{
    public EventState State { get; private set; } = EventState.Waiting;
    public string UniqueId { get; private set; }
    public abstract int Priority { get; }
    public abstract string EventName { get; }

    public event Action OnStarted;
    public event Action OnCompleted;
    public event Action OnCancelled;

    protected BaseQueuedEvent()
    {
        UniqueId = EventName + "_" + Guid.NewGuid().ToString();
    }

    #region 前置参数系统
    /// <summary>
    /// Values are stored as object, and GetProperty returns one only when its runtime type matches
    /// T. A missing key, a stored null, or an int read back as float all yield defaultValue.
    /// </summary>
    private Dictionary<string, object> properties = new Dictionary<string, object>();

    /// <summary>
    /// 设置自定义参数
    /// </summary>
    public void SetProperty(string key, object value)
    {
        properties[key] = value;
    }

    /// <summary>
    /// 获取自定义参数
    /// </summary>
    public T GetProperty<T>(string key, T defaultValue = default)
    {
        if (properties.ContainsKey(key) && properties[key] is T)
        {
            return (T)properties[key];
        }
        return defaultValue;
    }

    /// <summary>
    /// 检查是否包含指定参数
    /// </summary>
    public bool HasProperty(string key)
    {
        return properties.ContainsKey(key);
    }

    /// <summary>
    /// 获取所有参数
    /// </summary>
    public Dictionary<string, object> GetAllProperties()
    {
        // Returns a shallow copy, so adding or removing keys on the result leaves the event's own
        // dictionary unchanged.
        return new Dictionary<string, object>(properties);
    }
    #endregion

    public virtual void Start()
    {
        if (State != EventState.Waiting) return;

        State = EventState.Running;
        Debug.Log($"启动事件: {EventName}");
        OnStarted?.Invoke();
        OnEventStart();
    }

    public virtual void Complete()
    {
        if (State != EventState.Running) return;

        State = EventState.Completed;
        Debug.Log($"完成事件: {EventName}");
        OnCompleted?.Invoke();
        OnEventComplete();
    }

    public virtual void Cancel()
    {
        // Cancel works from Waiting or Running and sets Completed rather than a separate state, so
        // a later Start or Complete does nothing.
        if (State == EventState.Completed) return;

        State = EventState.Completed;
        Debug.Log($"取消事件: {EventName}");
        OnCancelled?.Invoke();
        OnEventCancel();
    }

    // 子类实现具体逻辑
    protected virtual void OnEventStart() { }
    protected virtual void OnEventComplete() { }
    protected virtual void OnEventCancel() { }
}
