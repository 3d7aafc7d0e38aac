/*
 * Sends a grid cell to a shared event scene and tracks that one event until it ends.
 * StartEventForCell records the cell, notes whether it is a reward cell, loads the configured
 * scene with that flag in the transition data and signals the cell ready once loading completes.
 * OnEventEnded clears the tracked state, and IsCurrentEventReward exposes the flag while the event
 * runs.
 */
using System;
using UnityEngine;

/// <summary>
/// 地块通用事件控制器
/// 为地块加载事件场景，并在事件结束后重置自身状态。
/// </summary>
public class EventProgressController : Singleton<EventProgressController>
{
    [Header("事件场景配置")]
    [SerializeField] private PrefabSpawnPreset defaultEventPreset;
    [SceneName] [SerializeField] private string eventSceneName = "Scene_CellScene";

    private SceneNaviGridCell activeCell;
    private bool waitingForEvent;
    private bool isRewardEvent; // 是否是奖励事件


    private void OnEnable()
    {        
        EventHandler.EventEndedEvent += OnEventEnded;
    }

    private void OnDisable()
    {
        EventHandler.EventEndedEvent -= OnEventEnded;
    }

    /// <summary>由点击流程（SceneNaviGridCell）在自身场景就绪后调用。</summary>
    public void StartEventForCell(SceneNaviGridCell cell)
    {
        // Invalid cells skip the event scene and are reported finished straight away, with the
        // cell passed along as it is, even when it is null.
        if (cell == null || cell.sceneNaviData == null)
        {
            Debug.LogWarning("[EventProgressController] cell 或 sceneNaviData 为 null，直接标记完成");
            GameProgressManager.Instance?.NotifyIslandFinished(cell);
            return;
        }

        activeCell = cell;
        waitingForEvent = true;
        
        // 检查是否是奖励事件
        isRewardEvent = cell.sceneNaviData.sceneType == SceneNaviType.Reward;
        
        // 始终使用默认事件场景，并传递是否为奖励事件
        var transitionData = new SceneTransitionData
        {
            targetScene = eventSceneName,
            spawnPreset = defaultEventPreset
        };
        // The flag travels under this key in the transition data so the loaded scene can read it.
        transitionData.customData["IsRewardEvent"] = isRewardEvent;
        
        Debug.Log($"[EventProgressController] 加载事件场景: {eventSceneName}, 奖励事件: {isRewardEvent}");
        TransitionManager.Instance.LoadSceneWithData(transitionData, true, onComplete: () =>
        {
            SceneNaviEventHandler.CallCellReady(cell);
        });
    }

    /// <summary>
    /// 事件场景加载完成回调
    /// </summary>
    private void OnEventSceneLoaded(EventSO eventSO)
    {
    }

    /// <summary>事件结束消息的业务回调：条件满足后重置状态。</summary>
    private void OnEventEnded()
    {
        // End messages that arrive when no event was started here are ignored.
        if (!waitingForEvent) return;

        Debug.Log("[EventProgressController] 事件结束");
        CompleteAndCleanup();
    }
    private void CompleteAndCleanup()
    {
        // Clearing the flags makes later end messages no-ops and makes IsCurrentEventReward report
        // false.
        waitingForEvent = false;
        isRewardEvent = false; // 重置奖励事件标志
        activeCell = null;
    }

    /// <summary>返回当前事件是否是奖励事件</summary>
    public bool IsCurrentEventReward() => isRewardEvent;

    /// <summary>
    /// Unsubscribes here as well as in OnDisable.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // 确保取消事件订阅，防止单例实例被销毁后仍被引用
        EventHandler.EventEndedEvent -= OnEventEnded;
    }
}
