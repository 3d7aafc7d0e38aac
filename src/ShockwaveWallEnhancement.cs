/*
 * For each explosion while active, turns the explosion damage into a flat defense amount and
 * applies one buff object to every plant-faction entity in the affected list. That buff and its
 * single modifier are built once in the constructor and shared by all targets and calls. Only the
 * modifier's value is rewritten per explosion. The buff is static, adds stacks, and allows up to
 * 999 of them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 震波固壁增强（毁灭路径）
/// 爆炸后为受波及的我方单位叠加永久防御力增益
/// </summary>
[CreateAssetMenu(fileName = "ShockwaveWallEnhancementSO", menuName = "增强效果/毁灭/震波固壁")]
public class ShockwaveWallEnhancementSO : EnhancementSO
{
    [Header("震波固壁配置")]
    public float defenseIncreaseRatio = 0.08f;
    public float maxIncreasePercentage = 180f;

    public override Enhancement CreateInstance()
    {
        return new ShockwaveWallEnhancement(this);
    }
}

[System.Serializable]
public class ShockwaveWallEnhancement : Enhancement
{
    private float defenseIncreaseRatio;
    private float maxIncreasePercentage;
    private Buff cachedBuff;
    private AttributeModifier cachedModifier;

    public ShockwaveWallEnhancement(EnhancementSO template) : base(template)
    {
        var so = template as ShockwaveWallEnhancementSO;
        defenseIncreaseRatio = so.defenseIncreaseRatio;
        maxIncreasePercentage = so.maxIncreasePercentage;

        // The value starts at 0 and is set on each explosion; maxIncreasePercentage is passed as
        // the fourth argument.
        cachedModifier = new AttributeModifier(
            AttributeType.Defense,
            ModifierType.FlatAdd,
            0f,
            maxIncreasePercentage);

        // Configured to add a stack per application up to 999, so repeated explosions can build up
        // on the same plant.
        cachedBuff = new Buff
        {
            buffName = "震波固壁",
            description = "防御力提升",
            duration = 0f,
            remainingDuration = 0f,
            isStatic = true,
            currentStacks = 1,
            maxStacks = 999,
            stackType = BuffStackType.AddStack,
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>
            {
                cachedModifier
            }
        };
    }

    public override void Activate()
    {
        EventHandler.OnExplosionEvent += OnExplosion;
        Debug.Log("[震波固壁] 激活");
    }

    public override void Deactivate()
    {
        EventHandler.OnExplosionEvent -= OnExplosion;
        Debug.Log("[震波固壁] 停用");
    }

    private void OnExplosion(ExplosionEventData data)
    {
        // The ratio is also divided by 100: damage 1000 with ratio 0.08 gives 1000 × 0.08 / 100 =
        // 0.8 defense.
        float increaseAmount = (data.Damage * defenseIncreaseRatio) / 100f;
        // Written before the loop, so every target of this explosion gets the same amount.
        cachedModifier.value = increaseAmount;

        // Filters by each affected entity's faction, not the explosion's, so plants caught in any
        // explosion qualify.
        foreach (var target in data.AffectedEntities)
        {
            if (target == null || target.CurrentFaction != Faction.Plant)
                continue;

            target.ApplyBuff(cachedBuff);
        }
    }
}
