/*
 * Keeps a negative modifier on ElationMaskInterval in proportion to how many zombie-faction
 * entities carry the Aha mark buff, capped at maxReduction. The count is rebuilt from the whole
 * entity list whenever a mark stacks or a buff with that name is removed. lastApplied records the
 * reduction in place, so an unchanged result skips the rewrite. Battle end and Deactivate both
 * clear the modifier.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Elation_KaramazovBrothers", menuName = "增强效果/欢愉/《卡拉马佐夫兄弟》")]
public class ElationKaramazovBrothersEnhancementSO:EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationKaramazovBrothersEnhancement(this);
    public float reductionPerMark = 0.3f;
    public float maxReduction = 3f;
}

[System.Serializable]
public class ElationKaramazovBrothersEnhancement : Enhancement
{
    private float reductionPerMark;
    private float maxReduction;
    /// <summary>
    /// The reduction currently applied, as a positive number; 0 means no modifier is in place.
    /// </summary>
    private float lastApplied;
    public ElationKaramazovBrothersEnhancement(EnhancementSO t) : base(t)
    {
        var so = (ElationKaramazovBrothersEnhancementSO)t;
        reductionPerMark = so.reductionPerMark;
        maxReduction = so.maxReduction;
    }
    public override void Activate()
    {
        lastApplied = 0f;
        ElationEventHandler.OnAhaMarkStacked += OnMarkChanged;
        EventHandler.BuffRemovedEvent += OnBuffRemoved;
        BattleEventHandler.OnBattleEnd += OnBattleEnd;
    }
    public override void Deactivate()
    {
        ElationEventHandler.OnAhaMarkStacked -= OnMarkChanged;
        EventHandler.BuffRemovedEvent -= OnBuffRemoved;
        BattleEventHandler.OnBattleEnd -= OnBattleEnd;
        // The modifier is removed only when a reduction is recorded as applied.
        if (lastApplied != 0f)
        {
            Singleton<AttributeManager>.Instance
                .RemoveFloatModifier("ElationMaskInterval", uniqueId);
            lastApplied = 0f;
        }
    }
    /// <summary>
    /// The stack count passed in is ignored; every mark change triggers a full recount.
    /// </summary>
    private void OnMarkChanged(Entity target, int stacks) => Recalculate();
    private void OnBuffRemoved(Entity entity, Buff buff)
    {
        if (buff.buffName == "阿哈印记") Recalculate();
    }
    private void Recalculate()
    {
        // Counts entities, not stacks: a zombie with any number of mark buffs adds 1. With no
        // EntityManager instance the count stays 0, and any applied reduction is then removed.
        int count = 0;
        if (Singleton<EntityManager>.Instance != null)
        {
            foreach (var e in Singleton<EntityManager>.Instance.GetEntitiesUnsafe())
            {
                if (e != null && e.CurrentFaction == Faction.Zombie
                    && e.GetBuffsByName("阿哈印记").Count > 0)
                    count++;
            }
        }
        // With reductionPerMark 0.3 and maxReduction 3, four marked zombies give 1.2, and twelve
        // give 3.6, which is capped to 3.
        float reduce = Mathf.Min(count * reductionPerMark, maxReduction);
        // The approximate comparison avoids rewriting the modifier over float rounding when the
        // result has not really changed.
        if (Mathf.Approximately(reduce, lastApplied)) return;
        // Remove-then-add replaces the old value, because a single uniqueId key holds the whole
        // reduction.
        Singleton<AttributeManager>.Instance
            .RemoveFloatModifier("ElationMaskInterval", uniqueId);
        if (reduce > 0)
            Singleton<AttributeManager>.Instance
                .AddFloatModifier("ElationMaskInterval", -reduce, uniqueId);
        lastApplied = reduce;
    }

    /// <summary>
    /// Clears the reduction at battle end but stays subscribed, so marks in a later battle build it
    /// up again from zero.
    /// </summary>
    private void OnBattleEnd()
    {
        Singleton<AttributeManager>.Instance
            .RemoveFloatModifier("ElationMaskInterval", uniqueId);
        lastApplied = 0f;
    }
}
