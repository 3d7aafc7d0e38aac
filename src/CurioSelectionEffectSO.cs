/*
 * Queues a curio-choice request on ChooseCurioManager, either limited to one CurioType or random.
 * Counts and rounds are clamped to at least 1 both in the inspector and when applied.
 * GetTotalCardCount returns countPerRound times rounds, so 3 per round over 2 rounds gives 6.
 */
using UnityEngine;

/// <summary>
/// 启动奇物选择会话的效果
/// </summary>
[CreateAssetMenu(fileName = "CurioSelectionEffectSO", menuName = "效果/CurioSelectionEffectSO")]
public class CurioSelectionEffectSO : EffectComponentSO
{
    [Header("每轮与轮数")]
    [Tooltip("每轮生成卡片数量")]
    [Min(1)] public int countPerRound = 3;
    [Tooltip("需要选择的轮数 / 次数")]
    [Min(1)] public int rounds = 1;

    [Header("生成方式")]
    [Tooltip("若为 true，则按指定类型生成（正面/负面），否则随机")]
    public bool useSpecificType = true;
    [Tooltip("当 useSpecificType 为 true 时使用该类型生成")]
    public CurioType specificType = CurioType.Positive;

    void OnValidate() { countPerRound = Mathf.Max(1, countPerRound); rounds = Mathf.Max(1, rounds); }
    public override void ApplyEffect()
    {
        if (!Application.isPlaying)
        {
            Debug.LogWarning("[CurioSelectionEffectSO] 当前不在 Play 模式，跳过启动会话。");
            return;
        }

        // Only the instance is checked for existence; the queueing itself goes through static
        // methods on the manager.
        if (ChooseCurioManager.Instance == null)
        {
            Debug.LogWarning("[CurioSelectionEffectSO] 未找到 ChooseCurioManager.Instance，无法启动选择会话。");
            return;
        }
        
        // 将启动请求排入队列（以链式子选择形式加入 modifier 链）
        int safeCount = Mathf.Max(1, countPerRound);
        // Clamping here means a zero or negative value written from code still produces a valid
        // request.
        int safeRounds = Mathf.Max(1, rounds);
        if (useSpecificType)
        {
            ChooseCurioManager.QueueTypeChoose(safeCount, specificType, safeRounds);
            Debug.Log($"[CurioSelectionEffectSO] 已添加按类型选择奇物到队列：{safeCount} / 轮, 轮数 {safeRounds}, 类型={specificType}");
        }
        else
        {
            ChooseCurioManager.QueueRandomChoose(safeCount, safeRounds);
            Debug.Log($"[CurioSelectionEffectSO] 已添加随机选择奇物到队列：{safeCount} / 轮, 轮数 {safeRounds}");
        }
    }
    
    private string GetConfigDescription()
    {
        // Reads the raw fields, so the text can differ from what ApplyEffect queues if a field was
        // set below 1.
        if (useSpecificType)
        {
            return $"按类型选择奇物: {countPerRound}/轮, 轮数 {rounds}, 类型={specificType}";
        }
        else
        {
            return $"随机选择奇物: {countPerRound}/轮, 轮数 {rounds}";
        }
    }
    
    /// <summary>
    /// 获取预期的总卡片数量
    /// </summary>
    public int GetTotalCardCount()
    {
        return countPerRound * rounds;
    }
}
