/*
 * Runs one event at a time by driving its node graph and UI through a shared EventHandler hub.
 * StartEvent stores the event and the completion callback, then requests the event prefab.
 * OnAfterPrefabLoad waits for the UI's DrawCompleted signal, then either hands control to a custom
 * event or walks nodes from startNode. Start and effect nodes advance at once; dialogue and choice
 * nodes pause until a continue, choice or effect-confirm input calls MoveToNextNode. An end node
 * requests the prefab unload, and OnAfterPrefabUnload resets all state and invokes the stored
 * callback.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 事件管理器 - 管理事件执行、节点流转和事件历史
/// </summary>
public class EventManager : MonoBehaviour
{
    /// <summary>
    /// Supplies random and reward events and stores the event history that the history methods here
    /// forward to.
    /// </summary>
    public EventDatabase eventDatabase;

    #region 预制体引用

    [Header("预制体引用")] [SerializeField] private GameObject perDialogUIPrefab; // 对话UI预制体
    [SerializeField] private GameObject eventOptionPrefab; // 事件选项预制体
    [SerializeField] private GameObject effectOptionPrefab; // 效果选项预制体

    #endregion

    #region 动画设置

    /// <summary>
    /// Read by EventOption through GetTransitionDuration as the length of its highlight fades.
    /// </summary>
    [Header("动画设置")] [SerializeField] private float transitionDuration = 0.1f; // 过渡动画持续时间

    #endregion

    #region 当前事件状态

    [SerializeField] private EventSO currentEvent; // 当前执行的事件
    [SerializeField] private NodeSO currentNode; // 当前执行的节点
    /// <summary>
    /// Changed only through SetWaitingForContinue, so every change is also published to the UI.
    /// </summary>
    private bool isWaitingForContinue = false; // 当前是否等待继续
    /// <summary>
    /// Becomes true only in OnAfterPrefabLoad and false only in OnAfterPrefabUnload, so it covers
    /// the time the event prefab is loaded, not the load request itself.
    /// </summary>
    private bool isEventActive = false; // 事件是否正在进行中

    #endregion

    #region 单例模式

    public static EventManager Instance { get; private set; }

    /// <summary>
    /// The first instance becomes the singleton and subscribes; later instances destroy their own
    /// GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            SubscribeToEvents();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Delegate removal matches on the target instance as well as the method, so a destroyed
    /// duplicate's unsubscription leaves the singleton's handlers attached.
    /// </summary>
    private void OnDestroy()
    {
        UnsubscribeFromEvents();
    }

    private void SubscribeToEvents()
    {
        EventHandler.DialogueContinueEvent += OnDialogueContinue;
        EventHandler.ChoiceSelectedEvent += OnChoiceSelected;
        EventHandler.EffectChoiceConfirmedEvent += OnEffectChoiceConfirmed;
        EventHandler.AfterPrefabLoadEvent += OnAfterPrefabLoad;
        EventHandler.AfterPrefabUnloadEvent += OnAfterPrefabUnload;
    }

    private void UnsubscribeFromEvents()
    {
        EventHandler.DialogueContinueEvent -= OnDialogueContinue;
        EventHandler.ChoiceSelectedEvent -= OnChoiceSelected;
        EventHandler.EffectChoiceConfirmedEvent -= OnEffectChoiceConfirmed;
        EventHandler.AfterPrefabLoadEvent -= OnAfterPrefabLoad;
        EventHandler.AfterPrefabUnloadEvent -= OnAfterPrefabUnload;
    }

    #endregion

    #region 事件启动与控制

    // 事件完成时的回调动作（由外部设置）
    private System.Action onEventEndCallback;

    // 自定义事件支持
    private CustomEventSO currentCustomEvent; // 当前执行的自定义事件（如果有）
    /// <summary>
    /// Taken from the loaded event prefab and passed to the custom event's ExecuteCustomEvent.
    /// </summary>
    private EventUIManager eventUIManager; // 当前事件 UI 管理器（预制体实例上的组件）

    // 标记当自定义事件正在被执行（用于判断输入是否应被外部逻辑接管）
    private bool isCustomEventActive = false;

    /// <summary>
    /// 开始一个事件（普通或自定义）
    /// </summary>
    /// <param name="eventToStart">要开始的事件（ScriptableObject）</param>
    /// <param name="onComplete">事件结束时的回调</param>
    public void StartEvent(EventSO eventToStart, System.Action onComplete = null)
    {
        // A start request made while an event is loaded is dropped, including its onComplete
        // callback.
        if (isEventActive)
        {
            Debug.LogWarning("[EventManager] 已经在处理事件状态中。");
            return;
        }

        if (eventToStart == null)
        {
            Debug.LogError("[EventManager] 传入事件为空");
            return;
        }

        currentEvent = eventToStart;
        onEventEndCallback = onComplete;

        // 判断是否为自定义事件
        if (eventToStart is CustomEventSO customEvent)
        {
            currentCustomEvent = customEvent;
            isCustomEventActive = true;
            Debug.Log("[EventManager] 将开始自定义事件：" + eventToStart.eventName);
        }
        else
        {
            currentCustomEvent = null;
            isCustomEventActive = false;
            Debug.Log("[EventManager] 将开始普通事件：" + eventToStart.eventName);
        }

        // The null-conditional call skips discovery when no EventCollectionManager instance
        // exists.
        Singleton<EventCollectionManager>.Instance?.DiscoverEvent(eventToStart);

        // 加载事件预制体（预制体加载完成后会触发 AfterPrefabLoadEvent）
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.Event, null, null);
    }

    /// <summary>
    /// The id is recorded in history before StartEvent runs, so it is recorded even if StartEvent
    /// then rejects the event.
    /// </summary>
    public void StartRandomEvent(System.Action onComplete = null)
    {
        var entry = eventDatabase.GetRandomEvent();
        if (entry != null)
        {
            // 记录到历史
            RecordEventToHistory(entry.eventId);

            StartEvent(entry.eventSO, onComplete);
            return;
        }

        Debug.LogError("[EventManager] 无法获取随机事件");
    }

    /// <summary>
    /// 启动一个随机奖励事件（奖励区域专用） - 从 rewardEvents 中随机选择
    /// </summary>
    public void StartRandomRewardEvent(System.Action onComplete = null)
    {
        if (eventDatabase == null)
        {
            Debug.LogError("[EventManager] eventDatabase 为空，无法获取奖励事件");
            return;
        }

        // The reward event is matched back to its database entry by eventName to get the id for
        // history; with no matching entry it still starts, unrecorded.
        var selected = eventDatabase.GetRandomRewardEvent();
        if (selected != null)
        {
            Debug.Log("[EventManager] 启动随机奖励事件：" + selected.eventName);

            // 记录到历史
            var entry = eventDatabase.GetEventEntry(selected.eventName);
            if (entry != null)
            {
                RecordEventToHistory(entry.eventId);
            }

            StartEvent(selected, onComplete);
            return;
        }

        // With no reward event available, this falls back to the normal random pool and its own
        // history recording.
        Debug.LogWarning("[EventManager] 没有可用的奖励事件，启动普通随机事件");
        StartRandomEvent(onComplete);
    }

    /// <summary>
    /// 记录事件到历史 - 统一的私有方法
    /// </summary>
    private void RecordEventToHistory(string eventId)
    {
        if (eventDatabase != null && !string.IsNullOrEmpty(eventId))
        {
            eventDatabase.RecordEventToHistory(eventId);
        }
    }

    /// <summary>
    /// 清空事件历史
    /// </summary>
    public void ClearEventHistory()
    {
        if (eventDatabase != null)
        {
            eventDatabase.ClearEventHistory();
            Debug.Log("[EventManager] 事件历史已清空");
        }
    }

    /// <summary>
    /// 强制结束事件流程（如果需要）
    /// </summary>
    public void ForceEndEvent()
    {
        // Skips the end node, so EventEndedEvent is not raised; unloading still runs the full
        // reset in OnAfterPrefabUnload.
        if (isEventActive)
        {
            Debug.Log("[EventManager] 强制结束事件流程");
            EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.Event, null, null);
        }
    }

    /// <summary>
    /// 获取转换持续时间
    /// </summary>
    public float GetTransitionDuration()
    {
        return transitionDuration;
    }

    /// <summary>
    /// 获取对话UI预制体
    /// </summary>
    public GameObject GetPerDialogUIPrefab()
    {
        return perDialogUIPrefab;
    }

    /// <summary>
    /// 获取事件选项预制体
    /// </summary>
    public GameObject GetEventOptionPrefab()
    {
        return eventOptionPrefab;
    }

    /// <summary>
    /// 获取效果选项预制体
    /// </summary>
    public GameObject GetEffectOptionPrefab()
    {
        return effectOptionPrefab;
    }

    /// <summary>
    /// 事件是否正在进行中
    /// </summary>
    public bool IsEventActive => isEventActive;

    /// <summary>
    /// 获取当前事件
    /// </summary>
    public EventSO CurrentEvent => currentEvent;

    /// <summary>
    /// 是否在执行自定义事件
    /// </summary>
    public bool IsCustomEvent => isCustomEventActive;

    #endregion

    #region 事件响应

    /// <summary>
    /// The load and unload events are shared by all prefab types, so only the Event type is handled
    /// here.
    /// </summary>
    private void OnAfterPrefabLoad(PrefabSceneType prefabType)
    {
        if (prefabType != PrefabSceneType.Event)
            return;

        isEventActive = true;
        Debug.Log("[EventManager] 事件预制体加载完成");

        // 在预制体加载后获取 UI 管理器，以便自定义事件可以操作它。
        eventUIManager = Singleton<PrefabTransitionManager>.Instance.GetLoadedPrefab(PrefabSceneType.Event).GetComponent<EventUIManager>();
        // GetComponent returns null when the prefab lacks an EventUIManager; a custom event then
        // receives null in ExecuteCustomEvent.
        if (eventUIManager == null)
        {
            Debug.LogWarning("[EventManager] 未找到 EventUIManager（若为自定义事件需确保存在）");
        }

        // 清空 UI
        EventHandler.CallClearChoicesEvent();
        // Leftover choices and dialogue are cleared before any drawing so the new event starts
        // from an empty UI.
        EventHandler.CallClearDialogsEvent();

        // Each path only subscribes here; work starts on DrawCompleted, which both handlers
        // unsubscribe from on their first call.
        if (isCustomEventActive && currentCustomEvent != null)
        {
            // 监听 DrawCompleted，等待绘制完成后再让自定义事件启动（确保 UI 已准备好）
            EventHandler.DrawCompletedEvent += OnCustomEventDrawCompleted;
        }
        else if (currentEvent != null && currentEvent.startNode != null)
        {
            EventHandler.DrawCompletedEvent += OnDrawCompleted;
        }
        else
        {
            Debug.LogError("[EventManager] 普通事件缺少 startNode 或 currentEvent 为 null");
        }
    }

    /// <summary>
    /// Every field set during the event is reset here, whether the unload came from an end node or
    /// from ForceEndEvent.
    /// </summary>
    private void OnAfterPrefabUnload(PrefabSceneType prefabType)
    {
        if (prefabType != PrefabSceneType.Event)
            return;

        isEventActive = false;
        currentEvent = null;
        currentNode = null;

        // 自定义事件清理（如果需要）
        if (currentCustomEvent != null)
        {
            // Catching the exception keeps the rest of the reset and the completion callback
            // running even if cleanup throws.
            try
            {
                currentCustomEvent.CleanupCustomEvent();
            }
            catch (System.Exception ex)
            {
                Debug.LogError("[EventManager] CleanupCustomEvent 抛出异常: " + ex);
            }
        }

        currentCustomEvent = null;
        isCustomEventActive = false;

        // 重置 UI 管理器引用
        eventUIManager = null;

        isWaitingForContinue = false;

        // 取消可能的订阅
        EventHandler.DrawCompletedEvent -= OnDrawCompleted;
        // Both handlers are removed because an unload can arrive before DrawCompleted has fired;
        // removing an absent handler does nothing.
        EventHandler.DrawCompletedEvent -= OnCustomEventDrawCompleted;

        Debug.Log("[EventManager] 事件预制体卸载完成");

        // 调用外部传入的完成回调
        onEventEndCallback?.Invoke();
        onEventEndCallback = null;
    }

    // 当自定义事件的绘制完成时被调用
    private void OnCustomEventDrawCompleted(EventSO eventSO)
    {
        // 取消监听，避免重复
        EventHandler.DrawCompletedEvent -= OnCustomEventDrawCompleted;

        // Guards against a DrawCompleted that arrives after the custom event was cleared.
        if (!isCustomEventActive || currentCustomEvent == null)
        {
            Debug.LogWarning("[EventManager] 收到自定义 DrawCompleted，但当前没有自定义事件");
            return;
        }

        Debug.Log("[EventManager] 自定义事件开始：" + currentCustomEvent.name);
        // EventStartedEvent is raised before InitializeCustomEvent, matching the order of the
        // normal path.
        EventHandler.CallEventStartedEvent(currentEvent);

        // 初始化并执行自定义事件
        currentCustomEvent.InitializeCustomEvent();
        currentCustomEvent.ExecuteCustomEvent(eventUIManager);
    }

    /// <summary>
    /// Unsubscribing first makes the walk start once per load, beginning at startNode.
    /// </summary>
    private void OnDrawCompleted(EventSO eventSO)
    {
        EventHandler.DrawCompletedEvent -= OnDrawCompleted;
        Debug.Log("[EventManager] DrawCompleted（普通事件路径）: 开始执行普通事件流程");
        EventHandler.CallEventStartedEvent(currentEvent);
        currentNode = currentEvent.startNode;
        ExecuteCurrentNode();
    }

    #endregion

    #region 节点执行

    /// <summary>
    /// Dispatches on the node's runtime type; a node of any type not listed does nothing, and the
    /// walk stops there.
    /// </summary>
    public void ExecuteCurrentNode()
    {
        if (currentNode == null)
            return;

        switch (currentNode)
        {
            case StartNodeSO startNode:
                ExecuteStartNode(startNode);
                break;
            case DialogueNodeSO dialogueNode:
                ExecuteDialogueNode(dialogueNode);
                break;
            case ChoiceDialogueNodeSO choiceDialogueNode:
                ExecuteChoiceDialogueNode(choiceDialogueNode);
                break;
            case ChoiceEffectNodeSO choiceEffectNode:
                ExecuteChoiceEffectNode(choiceEffectNode);
                break;
            case EffectNodeSO effectNode:
                ExecuteEffectNode(effectNode);
                break;
            case EndNodeSO endNode:
                ExecuteEndNode(endNode);
                break;
        }
    }

    /// <summary>
    /// Shows the dialogue area and chains straight into the next node within the same call.
    /// </summary>
    private void ExecuteStartNode(StartNodeSO startNode)
    {
        Debug.Log("Event Started: " + currentEvent.eventName);
        EventHandler.CallShowDialogAreaEvent();

        MoveToNextNode(startNode.nextNodeId);
    }

    /// <summary>
    /// Pauses the walk; only OnDialogueContinue moves past a dialogue node.
    /// </summary>
    private void ExecuteDialogueNode(DialogueNodeSO dialogueNode)
    {
        Debug.Log(dialogueNode.speaker + ": " + dialogueNode.dialogueContent);
        EventHandler.CallCreateDialogueEvent(dialogueNode);
        SetWaitingForContinue(true);
    }

    private void ExecuteChoiceDialogueNode(ChoiceDialogueNodeSO choiceDialogueNode)
    {
        Debug.Log("显示对话选择:");
        EventHandler.CallCreateDialogueChoicesEvent(choiceDialogueNode);
        // Waiting is turned off so continue input cannot advance the flow; only OnChoiceSelected
        // moves past this node.
        SetWaitingForContinue(false);
    }

    private void ExecuteChoiceEffectNode(ChoiceEffectNodeSO choiceEffectNode)
    {
        Debug.Log("显示效果选择:");
        // The dialogue area is hidden while effect options show; OnEffectChoiceConfirmed shows it
        // again when the next node needs it.
        EventHandler.CallHideDialogAreaEvent();
        EventHandler.CallShowEffectOptionsAreaEvent();
        EventHandler.CallCreateEffectChoicesEvent(choiceEffectNode);
        SetWaitingForContinue(false);
    }

    /// <summary>
    /// Effects run synchronously and the next node runs in the same call, so a chain of effect
    /// nodes runs within one call stack.
    /// </summary>
    private void ExecuteEffectNode(EffectNodeSO effectNode)
    {
        Debug.Log("执行效果节点");
        effectNode.ExecuteEffects();
        MoveToNextNode(effectNode.nextNodeId);
    }

    private void ExecuteEndNode(EndNodeSO endNode)
    {
        Debug.Log("事件结束: " + endNode.endMessage);
        EndEventNode();
    }

    #endregion

    #region 事件控制

    /// <summary>
    /// 结束当前事件节点，并准备卸载预制体
    /// </summary>
    public void EndEventNode()
    {
        // 隐藏UI
        EventHandler.CallHideDialogAreaEvent();
        // Hides both UI areas, raises EventEndedEvent and clears waiting, then calls EndEvent
        // after 0.2 seconds of unscaled time (SetUpdate(true)), so the delay elapses even with
        // timeScale at 0.
        EventHandler.CallHideEffectOptionsAreaEvent();

        // 触发事件结束事件
        EventHandler.CallEventEndedEvent();

        // 结束等待状态
        SetWaitingForContinue(false);

        // 延迟一点以便效果动画完成
        DOVirtual.DelayedCall(0.2f, () => { EndEvent(); }).SetUpdate(true);
    }

    /// <summary>
    /// Returns early if the event was already unloaded, for example by ForceEndEvent during the 0.2
    /// second delay.
    /// </summary>
    private void EndEvent()
    {
        if (!isEventActive)
        {
            Debug.LogWarning("[EventManager] EndEvent 调用时已非活动状态");
            return;
        }

        Debug.Log("[EventManager] 正在结束事件: " + currentEvent?.eventName);

        // 卸载事件预制体（会触发 AfterPrefabUnloadEvent -> 由 OnAfterPrefabUnload 做最终清理）
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.Event, null, null);
    }

    #endregion

    #region 用户输入处理

    /// <summary>
    /// During a custom event, continue input only clears the waiting flag and leaves node flow to
    /// the custom event.
    /// </summary>
    private void OnDialogueContinue()
    {
        if (isCustomEventActive)
        {
            // 自定义事件只结束等待状态，不做默认流转
            if (isWaitingForContinue)
            {
                SetWaitingForContinue(false);
            }

            return;
        }

        if (isWaitingForContinue)
        {
            // Only a dialogue node advances on continue; if the current node is of another type,
            // the input is ignored.
            DialogueNodeSO dialogueNode = currentNode as DialogueNodeSO;
            if (dialogueNode != null)
            {
                SetWaitingForContinue(false);
                MoveToNextNode(dialogueNode.nextNodeId);
            }
        }
    }

    /// <summary>
    /// Choices are cleared first for both normal and custom events.
    /// </summary>
    private void OnChoiceSelected(string targetNodeId)
    {
        // 清空选项UI
        EventHandler.CallClearChoicesEvent();

        // A custom event gets default node movement only when its AllowDefaultInputHandling is
        // true; otherwise the selection is left to it.
        if (isCustomEventActive && currentCustomEvent != null)
        {
            // 若自定义事件希望自行控制流程，则不做默认处理
            if (currentCustomEvent.AllowDefaultInputHandling)
            {
                MoveToNextNode(targetNodeId);
            }
            return;
        }

        MoveToNextNode(targetNodeId);
    }

    /// <summary>
    /// The effect area is hidden and choices cleared before deciding where the flow goes.
    /// </summary>
    private void OnEffectChoiceConfirmed(string targetNodeId)
    {
        // 结束效果节点的等待状态
        EventHandler.CallHideEffectOptionsAreaEvent();
        EventHandler.CallClearChoicesEvent();

        if (isCustomEventActive && currentCustomEvent != null)
        {
            if (currentCustomEvent.AllowDefaultInputHandling)
            {
                // 对于需要显示新对话的节点，显示对话区域
                NodeSO nextNode = currentEvent?.GetNodeById(targetNodeId);
                // The dialogue area is reshown only for a next node that is neither an effect
                // choice nor an end node: confirming into a DialogueNodeSO shows it, while an
                // EndNodeSO is left with both areas hidden.
                if (nextNode != null &&
                    !(nextNode is ChoiceEffectNodeSO) &&
                    !(nextNode is EndNodeSO))
                {
                    EventHandler.CallShowDialogAreaEvent();
                }

                MoveToNextNode(targetNodeId);
            }

            return;
        }

        // 默认流程
        NodeSO nextNode2 = currentEvent?.GetNodeById(targetNodeId);
        // Same rule as the custom path: the dialogue area is reshown unless the next node is an
        // effect choice or an end node.
        if (nextNode2 != null &&
            !(nextNode2 is ChoiceEffectNodeSO) &&
            !(nextNode2 is EndNodeSO))
        {
            EventHandler.CallShowDialogAreaEvent();
        }

        MoveToNextNode(targetNodeId);
    }

    #endregion

    #region 辅助方法

    /// <summary>
    /// Resolves the id through the event's GetNodeById and runs the node; an unknown id logs an
    /// error and leaves currentNode unchanged, so the walk stalls.
    /// </summary>
    private void MoveToNextNode(string nodeId)
    {
        if (string.IsNullOrEmpty(nodeId) || currentEvent == null)
        {
            Debug.LogWarning("无法移动到下一个节点: nodeId为空或currentEvent为空");
            return;
        }

        NodeSO nextNode = currentEvent.GetNodeById(nodeId);
        if (nextNode != null)
        {
            currentNode = nextNode;
            ExecuteCurrentNode();
        }
        else
        {
            Debug.LogError($"找不到ID为 {nodeId} 的节点");
        }
    }

    /// <summary>
    /// Publishes only real changes: two dialogue nodes in a row keep the flag true and raise no
    /// second notification.
    /// </summary>
    private void SetWaitingForContinue(bool waiting)
    {
        if (isWaitingForContinue == waiting)
            return;

        isWaitingForContinue = waiting;

        // 发布事件通知UI
        EventHandler.CallDialogueWaitingStateChangedEvent(isWaitingForContinue);
    }

    #endregion
}
