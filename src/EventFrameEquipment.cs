/*
 * Equipment that runs one random event through the event manager when triggered, and marks itself
 * completed when that event's callback fires. Start reads a flag from the pending scene-transition
 * data that switches it to the reward-only event pool. isEventRunning refuses a second start until
 * the callback clears it, and OnReset clears it too.
 */
using UnityEngine;

/// <summary>
/// 事件框架设备
/// 玩家交互时触发随机事件
/// 支持传入RewardEvent标记，实现奖励事件打开事件池
/// </summary>
public class EventFrameEquipment : SimulatedUniverseEquipment
{
    [Header("事件设置")]
    [SerializeField] private bool autoDisableAfterStart = false;
    
    /// <summary>
    /// Serialized default that ReadRewardEventFlag may overwrite in Start, when the transition data
    /// holds a bool under IsRewardEvent.
    /// </summary>
    [SerializeField] private bool onlyRewardEvents = false;
    
    private bool isEventRunning = false;

    protected override void Start()
    {
        base.Start();
        
        // 从 TransitionManager 读取是否是奖励事件的标记
        ReadRewardEventFlag();
    }
    
    /// <summary>
    /// 从场景切换数据中读取奖励事件标记
    /// </summary>
    private void ReadRewardEventFlag()
    {
        var transitionData = TransitionManager.Instance?.GetPendingData();
        if (transitionData != null && transitionData.customData != null)
        {
            // A missing key or a value that is not a bool leaves the serialized setting unchanged.
            if (transitionData.customData.TryGetValue("IsRewardEvent", out object isRewardEventObj))
            {
                if (isRewardEventObj is bool isRewardEvent)
                {
                    onlyRewardEvents = isRewardEvent;
                    Debug.Log($"[{equipmentName}] 从场景数据读取：奖励事件模式 = {onlyRewardEvents}");
                }
            }
        }
    }
    
    /// <summary>
    /// 手动触发事件
    /// </summary>
    public void OnInteractionTriggered()
    {
        if (IsCompleted)
        {
            Debug.LogWarning($"[{equipmentName}] 设备已完成，无需再次触发");
            return;
        }
        
        if (isEventRunning)
        {
            Debug.LogWarning($"[{equipmentName}] 事件正在进行中");
            return;
        }

        // StartRandomEvent is public and checks only the running flag, so the completed check
        // happens only on this path.
        StartRandomEvent();
    }
    
    /// <summary>
    /// 启动随机事件
    /// </summary>
    public void StartRandomEvent()
    {
        if (EventManager.Instance == null)
        {
            Debug.LogError($"[{equipmentName}] EventManager.Instance 为空，无法启动事件");
            return;
        }
        
        if (isEventRunning)
        {
            Debug.LogWarning($"[{equipmentName}] 事件已在运行中");
            return;
        }
        
        Debug.Log($"[{equipmentName}] 启动随机事件，奖励事件模式：{onlyRewardEvents}");
        
        // Set before the manager is called, so if the manager invokes the callback synchronously,
        // the callback's reset to false is not overwritten afterwards.
        isEventRunning = true;
        
        // With autoDisableAfterStart the point is shut off as soon as the event starts; otherwise
        // it stays on until MarkAsCompleted disables it.
        if (autoDisableAfterStart && interactionPoint != null)
        {
            interactionPoint.SetCanInteract(false);
        }
        
        if (onlyRewardEvents)
        {
            EventManager.Instance.StartRandomRewardEvent(OnEventCompleted);
        }
        else
        {
            EventManager.Instance.StartRandomEvent(OnEventCompleted);
        }
    }
    
    /// <summary>
    /// 事件完成回调
    /// </summary>
    private void OnEventCompleted()
    {
        Debug.Log($"[{equipmentName}] 随机事件已完成");
        
        isEventRunning = false;
        
        // MarkAsCompleted ignores repeat calls, so a second completion callback only clears the
        // running flag.
        MarkAsCompleted();
    }

    protected override void OnCompleted()
    {
        base.OnCompleted();
        Debug.Log($"[{equipmentName}] 事件框架设备已通过完成事件解锁");
    }

    protected override void OnReset()
    {
        base.OnReset();
        isEventRunning = false;
    }
}
