/*
 * For up to maxTriggerPerBattle plant deaths per battle (1 by default), restores one card usage.
 * triggeredCount is reset to zero at both battle start and battle end, so each battle gets its own
 * allowance. For each counted plant death, the plant's grid cell is cleared and
 * GameProgressManager.RestorePlantUsage gives back one use of that plant's ID.
 */
using UnityEngine;

/// <summary>
/// 战术撤退信标的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "战术撤退信标Enhancement", menuName = "增强效果/奇物/战术撤退信标")]
public class TacticalRetreatBeaconEnhancementSO : EnhancementSO
{
    [Header("战术撤退信标配置")]
    public int maxTriggerPerBattle = 1;
    
    public override Enhancement CreateInstance()
    {
        return new TacticalRetreatBeaconEnhancement(this);
    }
}

/// <summary>
/// 战术撤退信标实现
/// 每场战斗你所放置的第一个卡牌死后不会消耗其数量上限
/// </summary>
public class TacticalRetreatBeaconEnhancement : CurioEnhancement
{
    private int maxTriggerPerBattle;
    /// <summary>
    /// Counts triggers in the current battle. It is reset by OnBattleStart and OnBattleEnd and
    /// compared with maxTriggerPerBattle.
    /// </summary>
    private int triggeredCount;
    
    public TacticalRetreatBeaconEnhancement(EnhancementSO template) : base(template)
    {
        var beaconTemplate = template as TacticalRetreatBeaconEnhancementSO;
        maxTriggerPerBattle = beaconTemplate.maxTriggerPerBattle;
    }
    
    public override void Activate()
    {
        EventHandler.OnEntityKilledEvent += OnEntityKilled;
        BattleEventHandler.OnBattleStart += OnBattleStart;
        BattleEventHandler.OnBattleEnd += OnBattleEnd;
    }
    
    public override void Deactivate()
    {
        EventHandler.OnEntityKilledEvent -= OnEntityKilled;
        BattleEventHandler.OnBattleStart -= OnBattleStart;
        BattleEventHandler.OnBattleEnd -= OnBattleEnd;
    }
    
    private void OnBattleStart(BattleConfig config)
    {
        triggeredCount = 0;
    }
    
    private void OnBattleEnd()
    {
        triggeredCount = 0;
    }
    
    private void OnEntityKilled(Entity killed, Entity killer, DamageResult damageInfo)
    {
        // Once the allowance is spent, later kills in the same battle are ignored. A killed entity
        // qualifies only if it is a Plant.
        if (triggeredCount >= maxTriggerPerBattle) return;
        
        if (killed is Plant plant)
        {
            // The cell is cleared before the manager check, so clearing happens even without a
            // GameProgressManager. The trigger is counted only when the usage is actually
            // restored.
            Singleton<PlantingManager>.Instance.RemoveFromCell(plant.GridRow, plant.GridCol);
            int plantId = plant.PlantData.ID;
            var progressMgr = Singleton<GameProgressManager>.Instance;
            if (progressMgr != null)
            {
                progressMgr.RestorePlantUsage(plantId, 1);
                triggeredCount++;
                Debug.Log($"[战术撤退信标] 植物 {plantId} 卡牌已恢复");
            }
        }
    }
}
