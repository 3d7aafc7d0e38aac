/*
 * Queues a blessing-choice request on ChooseBlsManager when the effect is applied. It takes one of
 * three generation paths: a rarity distribution, a fixed rarity, or fully random. Counts and
 * rounds are clamped to at least 1 in OnValidate and again at apply time, so a queued request
 * never asks for zero cards or zero rounds. GetTotalCardCount reports the card total the
 * configuration implies. GetConfigDescription builds a matching text summary from the raw fields.
 */
using UnityEngine;

/// <summary>
/// 启动祝福选择会话的效果
/// </summary>
[CreateAssetMenu(fileName = "BlessingSelectionEffectSO", menuName = "效果/BlessingSelectionEffectSO")]
public class BlessingSelectionEffectSO : EffectComponentSO
{
    [Header("每轮与轮数")]
    [Tooltip("每轮生成卡片数量")]
    [Min(1)] public int countPerRound = 3;
    [Tooltip("需要选择的轮数 / 次数")]
    [Min(1)] public int rounds = 1;

    [Header("生成方式")]
    [Tooltip("优先使用 distribution（若勾选且 distribution 非空），否则按下面的选项生成")]
    public bool useDistribution = false;
    [Tooltip("当 useDistribution 为 true 时使用此分布生成")]
    public RarityDistribution distribution;

    [Tooltip("若不使用 distribution，可选择是否按指定稀有度生成（否则为随机）")]
    public bool useSpecificRarity = false;
    [Tooltip("当 useSpecificRarity 为 true 时使用该稀有度生成")]
    public BlsRarity specificRarity = BlsRarity.TwoStar;
    /// <summary>
    /// Clamps both values to at least 1 whenever the asset is edited in the inspector.
    /// </summary>
    void OnValidate() { countPerRound = Mathf.Max(1, countPerRound); rounds = Mathf.Max(1, rounds); }
    public override void ApplyEffect()
    {
        // Outside Play mode nothing is queued, so invoking the effect from editor tooling only
        // logs the warning.
        if (!Application.isPlaying)
        {
            Debug.LogWarning("[BlessingSelectionEffectSO] 当前不在 Play 模式，跳过启动会话。");
            return;
        }

        if (ChooseBlsManager.Instance == null)
        {
            Debug.LogWarning("[BlessingSelectionEffectSO] 未找到 ChooseBlsManager.Instance，无法启动选择会话。");
            return;
        }
        // 将启动请求排入队列（以链式子选择形式加入 modifier 链）
        int safeCount = Mathf.Max(1, countPerRound);
        // Clamped again here, so a 0 or negative value set from code still queues one card per
        // round and one round.
        int safeRounds = Mathf.Max(1, rounds);
        if (useDistribution)
        {
            if (distribution == null)
            {
                Debug.LogWarning("[BlessingSelectionEffectSO] useDistribution 为 true 但 distribution 为空，使用随机生成作为回退。");
                // A missing distribution falls back to exactly the same call as the plain random
                // branch.
                ChooseBlsManager.QueueRandomChoose(safeCount, safeRounds, false);
            }
            else
            {
                // In distribution mode the per-round card count comes from the distribution
                // itself, so safeCount is not passed. The trailing false is passed on every
                // branch.
                ChooseBlsManager.QueueDistributionChoose(distribution, safeRounds, false);
                Debug.Log($"[BlessingSelectionEffectSO] 已添加按分布选择祝福到队列：轮数 {safeRounds}");
            }
        }
        else
        {
            if (useSpecificRarity)
            {
                ChooseBlsManager.QueueRarityChoose(safeCount, specificRarity, safeRounds, false);
                Debug.Log($"[BlessingSelectionEffectSO] 已添加按稀有度选择祝福到队列：{safeCount} / 轮, 轮数 {safeRounds}, 稀有度={specificRarity}");
            }
            else
            {
                ChooseBlsManager.QueueRandomChoose(safeCount, safeRounds, false);
                Debug.Log($"[BlessingSelectionEffectSO] 已添加随机选择祝福到队列：{safeCount} / 轮, 轮数 {safeRounds}");
            }
        }
    }
    
    private string GetConfigDescription()
    {
        if (useDistribution && distribution != null)
        {
            return $"按分布选择祝福, 轮数 {rounds}";
        }
        else if (useSpecificRarity)
        {
            return $"按稀有度选择祝福: {countPerRound}/轮, 轮数 {rounds}, 稀有度={specificRarity}";
        }
        else
        {
            return $"随机选择祝福: {countPerRound}/轮, 轮数 {rounds}";
        }
    }
    
    /// <summary>
    /// 获取预期的总卡片数量
    /// </summary>
    public int GetTotalCardCount()
    {
        // Follows the same branch choice as ApplyEffect, but uses the unclamped fields. For
        // example, requirement counts 2 and 1 with rounds 3 give (2+1)*3 = 9. Rarity mode and
        // random mode both give countPerRound * rounds.
        if (useDistribution && distribution != null)
        {
            int total = 0;
            foreach (var req in distribution.Requirements)
            {
                total += req.Count;
            }
            return total * rounds;
        }
        else
        {
            return countPerRound * rounds;
        }
    }
}
