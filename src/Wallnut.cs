/*
 * A plant whose skill runs every shieldProvideInterval seconds and adds a Gugua shield to each
 * non-ghost plant within one cell. The shield amount is a fixed share of the Wallnut's own total
 * defense, and the skill does nothing if ShieldManager has no Gugua definition.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpriteRendererGroup), typeof(CustomPosition))]
public class Wallnut : Plant, IGridInitializable, IPoolable
{
    [SerializeField] [Header("Wallnut 配置")]
    private float shieldProvideInterval = 10f;
    [SerializeField]
    private float shieldDefenseRatio = 0.4f;

    protected override void InitializeSkills()
    {
        base.InitializeSkills();
        AddSkill("坚果护盾", weight: 1f, castTime: 0f, cooldown: shieldProvideInterval, ProvideShieldSkill);
    }

    private void ProvideShieldSkill()
    {
        var shieldSO = ShieldManager.Instance?.GetShieldSO(ShieldType.Gugua);
        if (shieldSO == null)
        {
            Debug.LogWarning("[Wallnut] 未找到坚果护盾配置");
            return;
        }

        // The amount comes from the Wallnut's total defense: 50 × 0.4 rounds to 20.
        int shieldAmount = Mathf.RoundToInt(attributes.totalDefense * shieldDefenseRatio);
        
        List<Plant> targets = PlantingManager.Instance.GetPlantsAround(gridRow, gridCol, 1);

        foreach (var plant in targets)
        {
            if (plant == null || plant.IsGhost)
                continue;
            
            plant.AddShield(ShieldType.Gugua, shieldAmount, this);
        }
        
        Debug.Log($"[Wallnut] 为自己提供护盾: {shieldAmount}");
    }
}
