/*
 * Turns a plant's current total shield into a flat attack buff. On each shield gain or break for a
 * plant, UpdateAttackBuff removes the old buff by name and re-sums the attached shields. It then
 * applies a fresh buff when the result rounds above zero. The value is recomputed only when one of
 * these two events fires. Deactivate unsubscribes but leaves existing buffs on their plants.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 星间构筑·安全载荷 - 植物的攻击力提高 X%（不可超过基础攻击力的 Y%）
/// 其中，X=每有1点护盾量，攻击力提高0.4
/// </summary>
[System.Serializable]
public class PreservationSafePayloadEnhancement : Enhancement
{
    /// <summary>
    /// Percentage of total shield turned into attack; 40 means 0.4 attack per shield point.
    /// </summary>
    private float shieldToAttackPercent;
    /// <summary>
    /// Percentage of base attack passed as the modifier's fourth argument; the template's tooltip
    /// describes it as the attack cap.
    /// </summary>
    private float attackCapPercent;

    public PreservationSafePayloadEnhancement(EnhancementSO template) : base(template)
    {
        var safePayloadTemplate = template as PreservationSafePayloadEnhancementSO;
        shieldToAttackPercent = safePayloadTemplate.shieldToAttackPercent;
        attackCapPercent = safePayloadTemplate.attackCapPercent;
    }

    public override void Activate()
    {
        EventHandler.OnShieldGainedEvent += OnShieldChanged;
        EventHandler.OnShieldBrokenEvent += OnShieldBroken;
        Debug.Log($"[星间构筑•安全载荷] 激活 - 护盾量{shieldToAttackPercent}%转化为攻击力，上限{attackCapPercent}%基础攻击");
    }

    public override void Deactivate()
    {
        EventHandler.OnShieldGainedEvent -= OnShieldChanged;
        EventHandler.OnShieldBrokenEvent -= OnShieldBroken;
        Debug.Log("[星间构筑•安全载荷] 停用");
    }

    /// <summary>
    /// 护盾事件回调
    /// </summary>
    /// <param name="entity">实体</param>
    /// <param name="provider">提供者</param>
    private void OnShieldChanged(Entity entity, Entity provider, int shieldAmount)
    {
        // 只处理植物
        Plant plant = entity as Plant;
        if (plant == null) return;

        // 更新攻击力 Buff
        UpdateAttackBuff(plant);
    }

    /// <summary>
    /// 护盾破碎事件回调
    /// </summary>
    /// <param name="entity">实体</param>
    /// <param name="shield">破碎的护盾</param>
    private void OnShieldBroken(Entity entity, Shield shield)
    {
        // 只处理植物
        Plant plant = entity as Plant;
        if (plant == null) return;

        // 更新攻击力 Buff
        UpdateAttackBuff(plant);
    }

    /// <summary>
    /// 更新攻击力 Buff（根据当前护盾量重算）
    /// </summary>
    /// <param name="plant">目标植物</param>
    private void UpdateAttackBuff(Plant plant)
    {
        // 计算总护盾量
        int totalShield = GetTotalShieldAmount(plant);

        // 移除旧的攻击力 Buff（由本增强来源引入，按名称移除）
        plant.RemoveBuffByName("安全载荷");

        // 如果有护盾，添加新的攻击力 Buff
        if (totalShield > 0)
        {
            // Example: 150 shield at 40% gives 60. A single shield point gives 0.4, which rounds
            // to 0, leaving the plant with no buff because the old one was already removed.
            int attackBoost = Mathf.RoundToInt(totalShield * (shieldToAttackPercent / 100f));

            if (attackBoost > 0)
            {
                // The fourth modifier argument is base attack times attackCapPercent / 100, so 50
                // base attack at 120 gives 60. Other buffs in these files pass -1 there.
                Buff attackBuff = new Buff
                {
                    buffName = "安全载荷",
                    description = $"攻击力提高{attackBoost}",
                    isStatic = true,
                    duration = 0,
                    remainingDuration = 0,
                    currentStacks = 1,
                    maxStacks = 1,
                    stackType = BuffStackType.Independent,
                    expireType = BuffExpireType.RemoveAll,
                    modifiers = new List<AttributeModifier>
                    {
                        new AttributeModifier(AttributeType.Attack, ModifierType.FlatAdd,
                            attackBoost,
                            plant.attributes.baseAttack * attackCapPercent / 100f)
                    }
                };

                plant.ApplyBuff(attackBuff);
            }
        }

    }

    /// <summary>
    /// 获取总护盾量
    /// </summary>
    /// <param name="plant">目标植物</param>
    /// <returns>总护盾量</returns>
    private int GetTotalShieldAmount(Plant plant)
    {
        // Sums CurrentHP over non-null attached shields. Whether a just-broken shield is counted
        // depends on whether it is still attached when the break event fires.
        int total = 0;
        foreach (var shield in plant.GetAttachedShields())
        {
            if (shield != null) total += shield.CurrentHP;
        }
        return total;
    }
}
