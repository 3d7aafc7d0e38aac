/*
 * Links plant survival to the Aha moment. While a moment is running, a plant's fatal damage is
 * handled up to maxTriggers times per battle: the moment ends, the plant heals by healPercent, and
 * the handler returns true. If reviveHealPercent is positive and any ghost plant exists when a
 * moment begins, one is picked at random, healed, revived, and the moment ends at once.
 * triggerCount is the only changing state; it is reset on Activate and at battle end.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "《审判》", menuName = "增强效果/欢愉/《审判》")]
public class ElationJudgmentEnhancementSO : EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationJudgmentEnhancement(this);
    [Tooltip("回复生命值百分比")]
    public float healPercent = 80f;
    [Tooltip("全队每场最多触发次数")]
    public int maxTriggers = 2;
    [Tooltip("强化：时刻触发时复活已死亡植物并回复的生命值百分比，<=0 不启用")]
    public float reviveHealPercent = 0f;
}

[System.Serializable]
public class ElationJudgmentEnhancement : Enhancement
{
    private float healPercent;
    private int maxTriggers;
    private float reviveHealPercent;
    private int triggerCount;

    public ElationJudgmentEnhancement(EnhancementSO t) : base(t)
    {
        var so = (ElationJudgmentEnhancementSO)t;
        healPercent = so.healPercent;
        maxTriggers = so.maxTriggers;
        reviveHealPercent = so.reviveHealPercent;
    }

    public override void Activate()
    {
        // Reset here as well as at battle end, so a reactivated instance starts with its full
        // allowance.
        triggerCount = 0;
        EventHandler.OnFatalDamageEvent += OnFatalDamage;
        ElationEventHandler.OnAhaMomentBegin += OnMomentBegin;
        BattleEventHandler.OnBattleEnd += ResetTriggers;
    }
    public override void Deactivate()
    {
        EventHandler.OnFatalDamageEvent -= OnFatalDamage;
        ElationEventHandler.OnAhaMomentBegin -= OnMomentBegin;
        BattleEventHandler.OnBattleEnd -= ResetTriggers;
    }

    /// <summary>
    /// Returns false for every case it declines: a non-plant entity, no moment in progress, or the
    /// limit already reached. With maxTriggers 2, the third qualifying fatal hit in one battle
    /// falls through.
    /// </summary>
    private bool OnFatalDamage(Entity entity, DamageResult result)
    {
        if (entity.CurrentFaction != Faction.Plant) return false;
        if (!Singleton<ElationPathManager>.Instance.IsInMoment) return false;
        if (triggerCount >= maxTriggers) return false;
        triggerCount++;
        Singleton<ElationPathManager>.Instance.EndAhaMoment();
        // healPercent is stored on a 0–100 scale, so the default 80 is passed as 0.8.
        entity.HealPercent(healPercent / 100f,null,false);
        return true;
    }

    private void OnMomentBegin()
    {
        // Zero or negative disables the revive branch, which is the template default.
        if (reviveHealPercent <= 0) return;
        // Dead plants are the ActivePlants entries flagged IsGhost.
        var deadPlants = Singleton<PlantingManager>.Instance.ActivePlants
            .Where(p => p.IsGhost).ToList();
        if (deadPlants != null && deadPlants.Count > 0)
        {
            Plant toRevive = deadPlants[Random.Range(0, deadPlants.Count)];
            // Heals before reviving, by a truncated share of totalHealth: 300 health at 50 gives
            // 150.
            toRevive.Heal((int)(toRevive.attributes.totalHealth * reviveHealPercent / 100f), null, true);
            toRevive.RevivePlant();
            // A successful revive uses up the moment that has just begun.
            Singleton<ElationPathManager>.Instance.EndAhaMoment();
        }
    }
    private void ResetTriggers() { triggerCount = 0; }
}
