/*
 * Singleton that runs one-shot and repeating callbacks from its own Update, using scaled delta
 * time. Timers live in an id map for lookup and in a running list for iteration. Removal only
 * flags a timer and drops it from the map, and flagged entries are purged after the loop. Timers
 * added during the loop wait in a pending list and join the running list at the end of that
 * Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 计时器管理器：按游戏时间（受时间缩放影响）在 Update 中驱动延时与重复回调。
/// AddTimer 返回大于 0 的 ID；绑定的拥有者被销毁后计时器自动停止。
/// </summary>
public class TimerManager : Singleton<TimerManager>
{
    private class Timer
    {
        public int id;
        public float remaining;
        public float interval;
        public bool repeat;
        public Action callback;
        public UnityEngine.Object owner;
        /// <summary>
        /// Set with ReferenceEquals so an unbound timer can be told from one whose owner Unity
        /// later destroys, since Unity's overloaded == treats a destroyed object as null.
        /// </summary>
        public bool hasOwner;
        public bool removed;
    }

    private readonly Dictionary<int, Timer> timers = new Dictionary<int, Timer>();
    private readonly List<Timer> runningTimers = new List<Timer>();
    // 回调中新加的计时器先放这里，下一帧才开始计时
    private readonly List<Timer> pendingTimers = new List<Timer>();
    private bool isUpdating;
    private int nextId = 1;

    /// <summary>
    /// 添加计时器
    /// </summary>
    /// <param name="delay">首次触发前的延时（秒）</param>
    /// <param name="callback">回调</param>
    /// <param name="repeat">是否重复</param>
    /// <param name="interval">重复间隔（秒），不大于 0 时使用 delay</param>
    /// <param name="owner">拥有者，销毁后计时器自动移除；为 null 表示不绑定</param>
    /// <returns>计时器 ID（&gt; 0）</returns>
    public int AddTimer(float delay, Action callback, bool repeat, float interval, UnityEngine.Object owner)
    {
        var timer = new Timer
        {
            id = nextId++,
            remaining = Mathf.Max(0f, delay),
            interval = interval > 0f ? interval : Mathf.Max(0f, delay),
            repeat = repeat,
            callback = callback,
            owner = owner,
            hasOwner = !ReferenceEquals(owner, null)
        };

        timers[timer.id] = timer;
        if (isUpdating)
        {
            pendingTimers.Add(timer);
        }
        else
        {
            runningTimers.Add(timer);
        }
        return timer.id;
    }

    /// <summary>
    /// 移除计时器（ID 不存在时忽略）
    /// </summary>
    public void RemoveTimer(int id)
    {
        if (timers.TryGetValue(id, out Timer timer))
        {
            // The flag reaches the same object held in runningTimers, so the loop skips it even
            // when it is removed mid-iteration or from inside a callback.
            timer.removed = true;
            timers.Remove(id);
        }
    }

    private void Update()
    {
        if (runningTimers.Count == 0 && pendingTimers.Count == 0)
        {
            return;
        }

        float deltaTime = Time.deltaTime;
        isUpdating = true;

        for (int i = 0; i < runningTimers.Count; i++)
        {
            Timer timer = runningTimers[i];
            if (timer.removed)
            {
                continue;
            }

            // 拥有者已销毁（Unity 的重载判空）
            if (timer.hasOwner && timer.owner == null)
            {
                RemoveTimer(timer.id);
                continue;
            }

            timer.remaining -= deltaTime;
            if (timer.remaining > 0f)
            {
                continue;
            }

            if (timer.repeat)
            {
                // 保留本帧超出的时间；一帧最多触发一次，积压的时间直接丢弃
                timer.remaining += timer.interval;
                // With remaining 0.5, a 3.5 s frame and interval 1, remaining goes to -3 and then
                // -2, so it resets to 1; an interval of 0 makes the timer fire every frame.
                if (timer.remaining <= 0f)
                {
                    timer.remaining = timer.interval;
                }
            }
            else
            {
                // A one-shot timer is unregistered before its callback runs, so RemoveTimer with
                // its id from inside the callback finds nothing.
                RemoveTimer(timer.id);
            }

            timer.callback();
        }

        isUpdating = false;

        // Purges finished and removed timers, then admits pending ones that were not removed, so a
        // timer added and removed in the same Update never runs.
        runningTimers.RemoveAll(t => t.removed);
        for (int i = 0; i < pendingTimers.Count; i++)
        {
            if (!pendingTimers[i].removed)
            {
                runningTimers.Add(pendingTimers[i]);
            }
        }
        pendingTimers.Clear();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        timers.Clear();
        runningTimers.Clear();
        pendingTimers.Clear();
    }
}
