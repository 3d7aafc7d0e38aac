/*
 * While active, adds fragmentReward CosmicFragment items after each battle victory whose current
 * battle config is Elite or BossMini. The amount is configured on PerformanceCoinEnhancementSO,
 * with 200 as the default. It is copied into the instance at construction.
 */
using UnityEngine;

/// <summary>
/// 绩效主义硬币的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "绩效主义硬币", menuName = "增强效果/奇物/绩效主义硬币")]
public class PerformanceCoinEnhancementSO : EnhancementSO
{
    [Header("绩效主义硬币配置")]
    public int fragmentReward = 200;
    
    public override Enhancement CreateInstance()
    {
        return new PerformanceCoinEnhancement(this);
    }
}

/// <summary>
/// 绩效主义硬币实现
/// 额外的奖励（精英战胜利时，额外获得200个全局物品）
/// </summary>
public class PerformanceCoinEnhancement : CurioEnhancement
{
    private int fragmentReward;
    
    public PerformanceCoinEnhancement(EnhancementSO template) : base(template)
    {
        var coinTemplate = template as PerformanceCoinEnhancementSO;
        fragmentReward = coinTemplate.fragmentReward;
    }
    
    public override void Activate()
    {
        BattleEventHandler.OnBattleVictory += OnBattleVictory;
    }
    
    public override void Deactivate()
    {
        BattleEventHandler.OnBattleVictory -= OnBattleVictory;
    }
    
    private void OnBattleVictory()
    {
        // When no BattleManager exists, the null-conditional yields null and the null check then
        // skips the reward. Victories in any other battle type also give nothing.
        var battleConfig = Singleton<BattleManager>.Instance?.GetCurrentBattleConfig();
        if (battleConfig != null && (battleConfig.battleType == BattleType.Elite || battleConfig.battleType == BattleType.BossMini))
        {
            Singleton<ItemManager>.Instance.AddItem("CosmicFragment", fragmentReward);
            Debug.Log($"[绩效主义硬币] 获得 {fragmentReward} 宇宙碎片");
        }
    }
}
