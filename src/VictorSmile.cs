/*
 * While active, calls GlobalPlantDataManager.ResetAllSavedPlantsHealth after each battle victory;
 * the subscription lasts from Activate to Deactivate.
 */
using UnityEngine;

/// <summary>
/// 胜利者的微笑的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "VictorSmileSO", menuName = "增强效果/奇物/胜利者的微笑")]
public class VictorSmileSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new VictorSmile(this);
    }
}

/// <summary>
/// 胜利者的微笑实现
/// 若战斗胜利，重置本场战斗所有植物的状态
/// </summary>
public class VictorSmile : CurioEnhancement
{
    public VictorSmile(EnhancementSO template) : base(template)
    {
    }
    
    public override void Activate()
    {
        BattleEventHandler.OnBattleVictory += OnBattleVictory;
    }
    
    public override void Deactivate()
    {
        BattleEventHandler.OnBattleVictory -= OnBattleVictory;
    }
    
    /// <summary>
    /// Runs on every victory, whatever the battle type, with no check of the battle config.
    /// </summary>
    private void OnBattleVictory()
    {
        Singleton<GlobalPlantDataManager>.Instance.ResetAllSavedPlantsHealth();
    }
}
