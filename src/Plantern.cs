/*
 * A plant that heals its neighbours on a skill cooldown. Every healingInterval seconds it heals
 * each living, non-ghost plant within healingRange cells by a fixed share of its own total health,
 * and spawns an effect if at least one plant gained health.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpriteRendererGroup), typeof(CustomPosition))]
public class Plantern : Plant, IGridInitializable, IPoolable
{
    [Header("Plantern 配置")]
    [SerializeField] private float healingInterval = 8f;
    [SerializeField] private float healingRatio = 0.1f;
    [SerializeField] private int healingRange = 1;

    protected override void InitializeSkills()
    {
        base.InitializeSkills();
        AddSkill("生命光环", weight: 1f, castTime: 0f, cooldown: healingInterval, HealingAuraSkill);
    }

    private void HealingAuraSkill()
    {
        // The heal amount comes from the Plantern's own total health: 300 × 0.1 rounds to 30. If
        // the result rounds to 0 or less, the skill does nothing.
        int healAmount = Mathf.RoundToInt(attributes.totalHealth * healingRatio);
        if (healAmount <= 0)
        {
            Debug.LogWarning("[Plantern] 治疗量为0，跳过技能");
            return;
        }

        List<Plant> plantsAround = PlantingManager.Instance.GetPlantsAround(gridRow, gridCol, healingRange);
        int healedCount = 0;

        foreach (var plant in plantsAround)
        {
            if (plant == null || plant.IsGhost || plant.IsDead)
                continue;

            // Only heals that actually restored health count toward healedCount, so plants already
            // at full health are not counted.
            int actualHeal = plant.Heal(healAmount, this, false);
            if (actualHeal > 0)
            {
                healedCount++;
                Debug.Log($"[Plantern] 治疗 {plant.ChineseName}: +{actualHeal} HP");
            }
        }

        if (healedCount > 0)
        {
            gameObject.SpawnEffect(EffectType.PlantRevive);
            Debug.Log($"[Plantern] 生命光环触发，治疗了 {healedCount} 个单位，每个 {healAmount} HP");
        }
    }
}
