/*
 * Wraps a blessing choice session in a queued event. The constructor records how cards are drawn
 * (random, a single rarity, or a rarity distribution) along with the round count, and Start hands
 * these to ChooseBlsManager together with OnChooseEnd. The event stays Running until the manager
 * calls OnChooseEnd and the ChooseBlessing prefab unload then calls Complete, which is what holds
 * the queue. Cancel force-ends the session only when the manager reports one is active.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 选择祝福事件 - 封装祝福选择流程为队列事件
/// </summary>
public class ChooseBlessingEvent : BaseQueuedEvent
{
    public override int Priority => 90; // 高优先级
    public override string EventName => "选择祝福";

    private enum ChooseBlessingType
    {
        Random,
        SpecificRarity,
        RarityDistribution
    }

    private int cardCount;
    private int rounds;
    private bool showEnhanced = false;
    private BlsRarity? specificRarity = null;
    private RarityDistribution rarityDistribution = null;
    private ChooseBlessingType choosingType = ChooseBlessingType.Random;

    /// <summary>
    /// 构造函数 - 随机选择祝福
    /// </summary>
    /// <param name="count">要选择的祝福数量</param>
    /// <param name="rounds">选择轮数</param>
    /// <param name="showEnhanced">是否显示增强效果</param>
    public ChooseBlessingEvent(int count, int rounds = 1, bool showEnhanced = false)
    {
        this.cardCount = count;
        // Rounds is clamped to at least 1, so 0 or -2 become 1, while count is stored as given.
        this.rounds = Mathf.Max(1, rounds);
        this.showEnhanced = showEnhanced;
        this.choosingType = ChooseBlessingType.Random;

        // 设置前置参数
        SetProperty("CardCount", count);
        SetProperty("Rounds", this.rounds);
        SetProperty("ShowEnhanced", showEnhanced);
        SetProperty("Type", "Random");
        SetProperty("StartTime", Time.time);
    }

    /// <summary>
    /// 构造函数 - 按特定稀有度选择祝福
    /// </summary>
    /// <param name="count">要选择的祝福数量</param>
    /// <param name="rarity">指定稀有度</param>
    /// <param name="rounds">选择轮数</param>
    /// <param name="showEnhanced">是否显示增强效果</param>
    public ChooseBlessingEvent(int count, BlsRarity rarity, int rounds = 1, bool showEnhanced = false)
    {
        this.cardCount = count;
        this.specificRarity = rarity;
        this.rounds = Mathf.Max(1, rounds);
        this.showEnhanced = showEnhanced;
        this.choosingType = ChooseBlessingType.SpecificRarity;

        // 设置前置参数
        SetProperty("CardCount", count);
        SetProperty("Rounds", this.rounds);
        SetProperty("ShowEnhanced", showEnhanced);
        SetProperty("Rarity", rarity);
        SetProperty("Type", "SpecificRarity");
        SetProperty("StartTime", Time.time);
    }

    /// <summary>
    /// 构造函数 - 按稀有度分布要求选择祝福
    /// </summary>
    /// <param name="distribution">稀有度分布要求</param>
    /// <param name="rounds">选择轮数</param>
    /// <param name="showEnhanced">是否显示增强效果</param>
    public ChooseBlessingEvent(RarityDistribution distribution, int rounds = 1, bool showEnhanced = false)
    {
        // On a null distribution the constructor returns early. choosingType stays Random,
        // cardCount and rounds keep their default of 0, and no properties are set, so Start would
        // open a random session with those values.
        if (distribution == null)
        {
            Debug.LogError("[ChooseBlessingEvent] RarityDistribution 不能为空");
            return;
        }

        this.rarityDistribution = distribution;
        this.cardCount = CalculateTotalCount(distribution);
        this.rounds = Mathf.Max(1, rounds);
        this.showEnhanced = showEnhanced;
        this.choosingType = ChooseBlessingType.RarityDistribution;

        // 设置前置参数
        SetProperty("CardCount", cardCount);
        SetProperty("Rounds", this.rounds);
        SetProperty("ShowEnhanced", showEnhanced);
        SetProperty("Distribution", distribution);
        SetProperty("Type", "RarityDistribution");
        SetProperty("StartTime", Time.time);
    }

    /// <summary>
    /// 计算分布要求的总数量
    /// </summary>
    private int CalculateTotalCount(RarityDistribution distribution)
    {
        // Sums the Count of every requirement. Requirements of 3 and 2 give 5, and an empty list
        // gives 0.
        int total = 0;
        foreach (var req in distribution.Requirements)
        {
            total += req.Count;
        }
        return total;
    }

    protected override void OnEventStart()
    {
        Debug.Log($"[ChooseBlessingEvent] 开始选择祝福事件 - 卡片数: {cardCount}, 轮数: {rounds}, 类型: {choosingType}, 显示强化: {showEnhanced}");

        // 直接启动选择会话
        StartChooseBlessingSession();
    }

    /// <summary>
    /// 启动选择祝福会话 - 类似ShopManager.ShowShop的逻辑
    /// </summary>
    private void StartChooseBlessingSession()
    {
        // Without a manager the event completes at once and no prefab load is requested.
        if (ChooseBlsManager.Instance == null)
        {
            Debug.LogError("[ChooseBlessingEvent] ChooseBlsManager.Instance 为空!");
            Complete();
            return;
        }

        // The load is requested with no callback, and the session is started immediately after
        // without waiting on it.
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.ChooseBlessing, null);

        switch (choosingType)
        {
            case ChooseBlessingType.Random:
                ChooseBlsManager.Instance.InternalStartChooseBlessingSession(cardCount, rounds, showEnhanced, OnChooseEnd);
                break;
            case ChooseBlessingType.SpecificRarity:
                // specificRarity has a value here because only the rarity constructor selects
                // SpecificRarity.
                ChooseBlsManager.Instance.InternalStartChooseBlessingSession(cardCount, specificRarity.Value, rounds, showEnhanced, OnChooseEnd);
                break;
            case ChooseBlessingType.RarityDistribution:
                ChooseBlsManager.Instance.InternalStartChooseBlessingSession(rarityDistribution, rounds, showEnhanced, OnChooseEnd);
                break;
        }
    }

    private void OnChooseEnd()
    {
        Debug.Log("[ChooseBlessingEvent] 选择祝福预制体卸载，事件完成");
        Debug.Log("触发选择祝福事件完成");
        // Passing Complete as the unload callback keeps the event Running, and so keeps the queue
        // waiting, until that callback is invoked.
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.ChooseBlessing, Complete);
    }
    protected override void OnEventComplete()
    {
        // StartTime was set in the constructor, so the logged time includes any wait in the queue.
        float duration = Time.time - GetProperty<float>("StartTime", 0f);
        Debug.Log($"[ChooseBlessingEvent] 选择祝福事件完成，用时: {duration:F1}秒");
    }

    protected override void OnEventCancel()
    {
        // 取消选择会话
        if (ChooseBlsManager.Instance != null && ChooseBlsManager.Instance.IsChoosingActive())
        {
            ChooseBlsManager.Instance.ForceEndChooseBlessingSession();
        }

        Debug.Log("[ChooseBlessingEvent] 选择祝福事件被取消");
    }
}
