/*
 * Test tool that starts a chosen EventSO through EventManager, raises event-system signals by hand
 * and logs the signals it receives. It subscribes to the EventHandler events in Start and removes
 * the same handlers in OnDestroy, so the two lists must stay matched. The state getters read
 * EventManager's private fields by name through reflection. They fall back to placeholder text, or
 * false, when the manager or a field is missing.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Reflection; // 用于获取私有字段
using System.Text;

public class EventDebugger : MonoBehaviour
{
    [Header("调试设置")]
    [SerializeField]
    private bool enableDebugLog = true;
    
    [Header("测试事件列表")]
    public List<EventSO> testEvents = new List<EventSO>();
    /// <summary>
    /// Not serialized, so it resets to 0 whenever the component loads; set it from code before
    /// calling StartSelectedEvent.
    /// </summary>
    [System.NonSerialized]
    public int selectedEventIndex = 0;

    /// <summary>
    /// Handlers are attached only here, so signals raised before Start runs are not logged.
    /// </summary>
    private void Start()
    {
        // 订阅事件用于调试
        SubscribeToEvents();
    }

    private void OnDestroy()
    {
        // Removes the handlers from the static events; otherwise those delegates would keep
        // calling this destroyed component.
        UnsubscribeFromEvents();
    }

    #region 事件订阅

    private void SubscribeToEvents()
    {
        EventHandler.EventStartedEvent += OnEventStarted;
        EventHandler.EventEndedEvent += OnEventEnded;
        EventHandler.DialogueContinueEvent += OnDialogueContinue;
        EventHandler.ChoiceSelectedEvent += OnChoiceSelected;
        EventHandler.EffectChoiceConfirmedEvent += OnEffectChoiceConfirmed;
    }

    private void UnsubscribeFromEvents()
    {
        EventHandler.EventStartedEvent -= OnEventStarted;
        EventHandler.EventEndedEvent -= OnEventEnded;
        EventHandler.DialogueContinueEvent -= OnDialogueContinue;
        EventHandler.ChoiceSelectedEvent -= OnChoiceSelected;
        EventHandler.EffectChoiceConfirmedEvent -= OnEffectChoiceConfirmed;
    }

    #endregion

    #region 调试方法

    /// <summary>
    /// 开始选中的事件
    /// </summary>
    public void StartSelectedEvent()
    {
        if (testEvents.Count == 0)
        {
            LogDebug("测试事件列表为空！");
            return;
        }

        // The index must lie in 0..Count-1, and a null slot in the list is reported instead of
        // started.
        if (selectedEventIndex >= 0 && selectedEventIndex < testEvents.Count)
        {
            EventSO eventToStart = testEvents[selectedEventIndex];
            if (eventToStart != null)
            {
                if (EventManager.Instance != null)
                {
                    EventManager.Instance.StartEvent(eventToStart, null);
                    LogDebug($"开始事件: {eventToStart.eventName}");
                }
                else
                {
                    LogDebug("EventManager.Instance 为空！");
                }
            }
            else
            {
                LogDebug("选定的事件为空！");
            }
        }
        else
        {
            LogDebug("选定的事件索引超出范围！");
        }
    }

    /// <summary>
    /// 强制继续对话
    /// </summary>
    public void ForceContinueDialogue()
    {
        EventHandler.CallDialogueContinueEvent();
        LogDebug("强制继续对话");
    }

    /// <summary>
    /// 强制结束事件
    /// </summary>
    public void ForceEndEvent()
    {
        // While this component is subscribed, raising the ended event also runs OnEventEnded,
        // which clears all UI.
        EventHandler.CallEventEndedEvent();
        LogDebug("强制结束事件");
    }

    /// <summary>
    /// 清除所有UI
    /// </summary>
    public void ClearAllUI()
    {
        // Raises four clear or hide signals; the listeners on them do the actual clearing.
        EventHandler.CallClearChoicesEvent();
        EventHandler.CallClearDialogsEvent();
        EventHandler.CallHideDialogAreaEvent();
        EventHandler.CallHideEffectOptionsAreaEvent();
        LogDebug("清除所有UI");
    }

    /// <summary>
    /// 打印详细调试信息
    /// </summary>
    public void PrintDetailedDebugInfo()
    {
        LogDebug(GetDetailedDebugInfo());
    }

    #endregion

    #region 私有方法

    private void LogDebug(string message)
    {
        // Every message from this class passes through here, so one inspector flag silences them
        // all.
        if (enableDebugLog)
        {
            Debug.Log($"[EventDebugger] {message}");
        }
    }

    #endregion

    #region 事件处理回调

    private void OnEventStarted(EventSO eventData)
    {
        LogDebug($"事件开始: {eventData.eventName}");
    }

    private void OnEventEnded()
    {
        LogDebug("事件结束");
        // Any event end, natural or forced, also clears the dialogue, choice and effect UI.
        ClearAllUI();
    }

    private void OnDialogueContinue()
    {
        LogDebug("对话继续");
    }

    private void OnChoiceSelected(string targetNodeId)
    {
        LogDebug($"选择被选中: {targetNodeId}");
    }

    private void OnEffectChoiceConfirmed(string targetNodeId)
    {
        LogDebug($"效果选择确认: {targetNodeId}");
    }

    #endregion

    #region 信息获取方法

    /// <summary>
    /// 获取当前事件名称
    /// </summary>
    public string GetCurrentEventName()
    {
        if (EventManager.Instance == null)
        {
            return "EventManager未找到";
        }
        
        // Looked up by private field name. If the field is renamed, GetField returns null and the
        // method reports no current event instead of throwing.
        var field = typeof(EventManager).GetField("currentEvent", 
            BindingFlags.NonPublic | BindingFlags.Instance);
        var currentEvent = field?.GetValue(EventManager.Instance) as EventSO;
        return currentEvent?.eventName ?? "无当前事件";
    }

    /// <summary>
    /// 获取当前节点信息
    /// </summary>
    public string GetCurrentNodeInfo()
    {
        if (EventManager.Instance == null)
        {
            return "EventManager未找到";
        }
        
        // Same name-based lookup as GetCurrentEventName, so it depends on the field staying named
        // currentNode.
        var field = typeof(EventManager).GetField("currentNode", 
            BindingFlags.NonPublic | BindingFlags.Instance);
        var currentNode = field?.GetValue(EventManager.Instance) as NodeSO;
        return currentNode?.nodeName ?? "无当前节点";
    }

    /// <summary>
    /// 获取当前节点类型
    /// </summary>
    public string GetCurrentNodeType()
    {
        if (EventManager.Instance == null)
        {
            return "EventManager未找到";
        }
        
        var field = typeof(EventManager).GetField("currentNode", 
            BindingFlags.NonPublic | BindingFlags.Instance);
        var currentNode = field?.GetValue(EventManager.Instance) as NodeSO;
        return currentNode?.GetNodeType().ToString() ?? "无节点类型";
    }

    /// <summary>
    /// 检查是否等待继续
    /// </summary>
    public bool IsWaitingForContinue()
    {
        if (EventManager.Instance == null)
        {
            return false;
        }
        
        var field = typeof(EventManager).GetField("isWaitingForContinue", 
            BindingFlags.NonPublic | BindingFlags.Instance);
        // A missing field yields false through the null fallback before the cast.
        return (bool)(field?.GetValue(EventManager.Instance) ?? false);
    }

    /// <summary>
    /// 获取详细调试信息字符串
    /// </summary>
    private string GetDetailedDebugInfo()
    {
        // Outside play mode the report is replaced by a short notice.
        if (!Application.isPlaying)
        {
            return "游戏未运行";
        }

        var info = new StringBuilder();
        info.AppendLine("=== 事件系统调试信息 ===");
        info.AppendLine($"当前事件: {GetCurrentEventName()}");
        info.AppendLine($"当前节点: {GetCurrentNodeInfo()}");
        info.AppendLine($"节点类型: {GetCurrentNodeType()}");
        info.AppendLine($"等待继续: {IsWaitingForContinue()}");
        info.AppendLine($"EventManager实例: {(EventManager.Instance != null ? "存在" : "不存在")}");
        info.AppendLine($"测试事件数量: {testEvents.Count}");
        info.AppendLine($"当前选择索引: {selectedEventIndex}");
        
        return info.ToString();
    }

    #endregion
}
