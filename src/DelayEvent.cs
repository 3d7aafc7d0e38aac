/*
 * Completes itself after a set number of real seconds using a coroutine hosted on the
 * EventQueueManager singleton, so ClearQueue's StopAllCoroutines stops that timer too.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 延时事件
/// 作用：按指定秒数延时后完成，常用于动画等待/流程间隔/过程衔接
/// 实现：协程 WaitForSecondsRealtime，不受时间尺影响；通过 EventQueueManager 挂载协程
/// 标签：事件系统 / 队列任务 / 延时 / 协程 / 节奏与时序
/// </summary>
public class DelayEvent : BaseQueuedEvent
{
    private float delay;
    private Coroutine delayCoroutine;

    public override int Priority => 60; // 中等优先级
    public override string EventName => "延时事件";

    /// <summary>
    /// 构造：设置延时时长（单位：秒；使用真实时间）
    /// </summary>
    public DelayEvent(float delayTime)
    {
        this.delay = delayTime;
    }

    protected override void OnEventStart()
    {
        Debug.Log($"开始延时 {delay} 秒");
        // 由事件队列统一挂载协程，确保队列驱动与错误隔离
        delayCoroutine = Singleton<EventQueueManager>.Instance.StartCoroutine(DelayComplete());
    }

    protected override void OnEventComplete()
    {
        Debug.Log("延时结束");

        // Stopping the coroutine matters when the event is completed early from outside.
        if (delayCoroutine != null)
        {
            Singleton<EventQueueManager>.Instance.StopCoroutine(delayCoroutine);
        }
    }

    private IEnumerator DelayComplete()
    {
        yield return new WaitForSecondsRealtime(delay);
        // If the event was cancelled or completed in the meantime, this call does nothing because
        // State is no longer Running.
        Complete();
    }
}
