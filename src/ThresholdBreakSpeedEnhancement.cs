/*
 * On each explosion whose damage reaches damageThreshold, applies a timed speed buff to every
 * plant-faction entity in the affected list. One Buff object, built in the constructor from the
 * template values, is reused for every target and explosion. It is non-static with one stack and
 * uses ResetDuration stacking, so a repeat application targets the timer rather than adding
 * stacks.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 破阈速迸增强（毁灭路径）
/// 爆炸伤害超过阈值时，叠加持续的速度增益
/// </summary>
[CreateAssetMenu(fileName = "ThresholdBreakSpeedEnhancementSO", menuName = "增强效果/毁灭/破阈速迸")]
public class ThresholdBreakSpeedEnhancementSO : EnhancementSO
{
    [Header("破阈速迸配置")]
    public int damageThreshold = 3600;
    public float speedIncrease = 20f;
    public float duration = 10f;

    public override Enhancement CreateInstance()
    {
        return new ThresholdBreakSpeedEnhancement(this);
    }
}

[System.Serializable]
public class ThresholdBreakSpeedEnhancement : Enhancement
{
    private int damageThreshold;
    private float speedIncrease;
    private float duration;
    private Buff cachedBuff;

    public ThresholdBreakSpeedEnhancement(EnhancementSO template) : base(template)
    {
        var so = template as ThresholdBreakSpeedEnhancementSO;
        damageThreshold = so.damageThreshold;
        speedIncrease = so.speedIncrease;
        duration = so.duration;

        // duration and remainingDuration both start at the template's duration, 10 by default.
        cachedBuff = new Buff
        {
            buffName = "破阈速迸",
            description = $"速度提高{speedIncrease}%",
            duration = duration,
            remainingDuration = duration,
            isStatic = false,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.ResetDuration,
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.Speed, ModifierType.PercentAdd, speedIncrease, -1f)
            }
        };
    }

    public override void Activate()
    {
        EventHandler.OnExplosionEvent += OnExplosion;
        Debug.Log($"[破阈速迸] 激活");
    }

    public override void Deactivate()
    {
        EventHandler.OnExplosionEvent -= OnExplosion;
        Debug.Log($"[破阈速迸] 停用");
    }

    private void OnExplosion(ExplosionEventData data)
    {
        // The threshold is inclusive: with 3600, damage 3600 passes and 3599 returns.
        if (data.Damage < damageThreshold)
            return;

        // Every qualifying plant receives the same cached buff object.
        foreach (var target in data.AffectedEntities)
        {
            // Checks each target's own faction, not the explosion's.
            if (target == null || target.CurrentFaction != Faction.Plant)
                continue;

            target.ApplyBuff(cachedBuff);
        }
    }
}
