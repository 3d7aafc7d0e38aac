/*
 * Wraps a curio choice session in a queued event, configured either for random curios or for one
 * CurioType. Start hands the settings to ChooseCurioManager with OnChooseEnd, and the event
 * completes only once the ChooseCurio prefab unload invokes Complete. Cancel force-ends the
 * session only when one is active.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 选择奇物事件 - 封装奇物选择流程为队列事件
/// </summary>
public class ChooseCurioEvent : BaseQueuedEvent
{
    public override int Priority => 85; // 高优先级，略低于祝福选择
    public override string EventName => "选择奇物";

    private enum ChooseCurioType
    {
        Random,
        SpecificType
    }

    private int cardCount;
    private int rounds;
    private CurioType? specificType = null;
    private ChooseCurioType choosingType = ChooseCurioType.Random;

    /// <summary>
    /// 构造函数 - 随机选择奇物
    /// </summary>
    /// <param name="count">要选择的奇物数量</param>
    /// <param name="rounds">选择轮数</param>
    public ChooseCurioEvent(int count, int rounds = 1)
    {
        this.cardCount = count;
        // Rounds is clamped to at least 1, while count is stored as given.
        this.rounds = Mathf.Max(1, rounds);
        this.choosingType = ChooseCurioType.Random;

        // 设置前置参数
        SetProperty("CardCount", count);
        SetProperty("Rounds", this.rounds);
        SetProperty("Type", "Random");
        SetProperty("StartTime", Time.time);
    }

    /// <summary>
    /// 构造函数 - 按特定类型选择奇物
    /// </summary>
    /// <param name="count">要选择的奇物数量</param>
    /// <param name="type">指定类型</param>
    /// <param name="rounds">选择轮数</param>
    public ChooseCurioEvent(int count, CurioType type, int rounds = 1)
    {
        this.cardCount = count;
        this.specificType = type;
        this.rounds = Mathf.Max(1, rounds);
        this.choosingType = ChooseCurioType.SpecificType;

        // 设置前置参数
        SetProperty("CardCount", count);
        SetProperty("Rounds", this.rounds);
        SetProperty("CurioType", type);
        SetProperty("Type", "SpecificType");
        SetProperty("StartTime", Time.time);
    }

    protected override void OnEventStart()
    {
        Debug.Log($"[ChooseCurioEvent] 开始选择奇物事件 - 卡片数: {cardCount}, 轮数: {rounds}, 类型: {choosingType}");

        StartChooseCurioSession();
    }

    /// <summary>
    /// 启动选择奇物会话 - 类似ShopManager.ShowShop的逻辑
    /// </summary>
    private void StartChooseCurioSession()
    {
        // Without a manager the event completes at once and no prefab load is requested.
        if (ChooseCurioManager.Instance == null)
        {
            Debug.LogError("[ChooseCurioEvent] ChooseCurioManager.Instance 为空!");
            Complete();
            return;
        }

        // The load is requested with no callback, and the session starts immediately after.
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.ChooseCurio, null);

        switch (choosingType)
        {
            case ChooseCurioType.Random:
                ChooseCurioManager.Instance.InternalStartChooseCurioSession(cardCount, rounds, OnChooseEnd);
                break;
            case ChooseCurioType.SpecificType:
                // specificType has a value here because only the type constructor selects
                // SpecificType.
                ChooseCurioManager.Instance.InternalStartChooseCurioSession(cardCount, specificType.Value, rounds, OnChooseEnd);
                break;
        }
    }

    private void OnChooseEnd()
    {
        Debug.Log("[ChooseCurioEvent] 选择奇物预制体卸载，事件完成");
        Debug.Log("触发选择奇物事件完成");
        // Complete runs as the unload callback, so the queue keeps waiting until that callback is
        // invoked.
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.ChooseCurio, Complete);
    }
    protected override void OnEventComplete()
    {
        float duration = Time.time - GetProperty<float>("StartTime", 0f);
        Debug.Log($"[ChooseCurioEvent] 选择奇物事件完成，用时: {duration:F1}秒");
    }

    protected override void OnEventCancel()
    {
        // 取消选择会话
        if (ChooseCurioManager.Instance != null && ChooseCurioManager.Instance.IsChoosingActive())
        {
            ChooseCurioManager.Instance.ForceEndChooseCurioSession();
        }

        Debug.Log("[ChooseCurioEvent] 选择奇物事件被取消");
    }
}
