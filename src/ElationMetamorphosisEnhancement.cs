/*
 * Before each battle, once enhancements are instantiated, gives every plant in the entity list a
 * static attack buff that scales with how many buffs named "欢愉" the plant holds. When the battle
 * ends, that buff is stripped from every plant still listed. Both handlers stay subscribed from
 * Activate to Deactivate.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "《变形记》", menuName = "增强效果/欢愉/《变形记》")]
public class ElationMetamorphosisEnhancementSO : EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationMetamorphosisEnhancement(this);
    [Tooltip("每个欢愉祝福提供的攻击力百分比")]
    public float attackPercentPerBlessing = 6f;
    [Tooltip("最大叠加层数")]
    public int maxStacks = 6;
}

[System.Serializable]
public class ElationMetamorphosisEnhancement : Enhancement
{
    private float attackPercentPerBlessing;
    public ElationMetamorphosisEnhancement(EnhancementSO t) : base(t)
    {
        var so = (ElationMetamorphosisEnhancementSO)t;
        attackPercentPerBlessing = so.attackPercentPerBlessing;
    }
    public override void Activate()
    {
        PreBattleEvent.OnPostEnhancementInstantiation += OnPostEnhancementInstantiation;
        BattleEventHandler.OnBattleEnd += OnBattleEnd;
    }
    public override void Deactivate()
    {
        PreBattleEvent.OnPostEnhancementInstantiation -= OnPostEnhancementInstantiation;
        BattleEventHandler.OnBattleEnd -= OnBattleEnd;
    }

    /// <summary>
    /// Walks all entities once per pre-battle setup and skips those that are not Plant.
    /// </summary>
    private void OnPostEnhancementInstantiation()
    {
        if (Singleton<EntityManager>.Instance != null)
        {
            foreach (var entity in Singleton<EntityManager>.Instance.GetEntitiesUnsafe())
            {
                if (entity is Plant plant)
                {
                    ApplyToPlant(plant);
                }
            }
        }
    }
    private void ApplyToPlant(Plant plant)
    {
        if (plant == null) return;
        if (plant.GetBuffsByName($"{uniqueId}_变形记加成").Count>0) return;
        // Removes any earlier buff of this name first, so applying again replaces the old bonus
        // instead of adding a second one.
        plant.RemoveBuffByName("变形記加成");
        // Counts buffs named "欢愉": with attackPercentPerBlessing 6 and three such buffs, the new
        // buff grants 18% attack. With none, the method returns after the removal above, leaving
        // the plant with no bonus.
        int stackCount = plant.GetBuffsByName("欢愉") != null ? plant.GetBuffsByName("欢愉").Count : 0;
        if (stackCount <= 0) return;
        // Both durations are -1 and the buff is static; it is removed by name in OnBattleEnd.
        var buff = new Buff
        {
            buffName = "变形記加成",
            description = $"变形記效果，攻击力提高{stackCount * attackPercentPerBlessing}%",
            duration = -1f,
            remainingDuration = -1f,
            isStatic = true,
            expireType=BuffExpireType.RemoveAll,
            modifiers = new System.Collections.Generic.List<AttributeModifier>
                        {
                            new AttributeModifier(AttributeType.Attack, ModifierType.PercentAdd, attackPercentPerBlessing*stackCount)
                        }
        };
        plant.ApplyBuff(buff);
    }

    /// <summary>
    /// Removes the buff by the same name ApplyToPlant uses, from every plant in the entity list at
    /// battle end.
    /// </summary>
    private void OnBattleEnd()
    {
        if (Singleton<EntityManager>.Instance != null)
        {
            foreach (var entity in Singleton<EntityManager>.Instance.GetEntitiesUnsafe())
            {
                if (entity is Plant plant)
                {
                    plant.RemoveBuffByName("变形記加成");
                }
            }
        }
    }
}
