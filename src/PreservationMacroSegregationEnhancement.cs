/*
 * When a friendly plant takes damage, this drains shield from one randomly chosen other living
 * friendly plant that has shield. If any shield was actually drained, it heals the damaged plant
 * by the full damage. OnDamageReceived filters the event and finds donors through HasAnyShield,
 * and ConsumeShield drains shields in descending priority. isProcessing is held during the heal so
 * damage events raised inside it are ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 神性构筑·宏观偏析 - 当任意友方植物受到攻击时，
/// 随机扣除场上1个含护盾的友方植物相当于该伤害150%的护盾值，同时为受击植物恢复本次伤害量的生命值。
/// </summary>
[System.Serializable]
public class PreservationMacroSegregationEnhancement : Enhancement
{
    /// <summary>
    /// Drain size as a percentage of the damage; 150 means a 40-damage hit asks for 60 shield.
    /// </summary>
    private float shieldCostPercent;
    // 标记：正在处理回血期间（防止递归触发）
    private bool isProcessing = false;

    public PreservationMacroSegregationEnhancement(EnhancementSO template) : base(template)
    {
        var segregationTemplate = template as PreservationMacroSegregationEnhancementSO;
        shieldCostPercent = segregationTemplate.shieldCostPercent;
    }

    public override void Activate()
    {
        EventHandler.DamageReceivedEvent += OnDamageReceived;
        Debug.Log($"[神性构筑•宏观偏析] 激活 - 受到攻击时转移{shieldCostPercent}%伤害到随机盟友护盾并回复生命");
    }

    public override void Deactivate()
    {
        EventHandler.DamageReceivedEvent -= OnDamageReceived;
        Debug.Log("[神性构筑•宏观偏析] 停用");
    }

    /// <summary>
    /// 受到伤害事件：当友方植物受到攻击时触发
    /// </summary>
    private void OnDamageReceived(Entity attacker, Entity target, float damage)
    {
        if (isProcessing) return;

        // 只处理植物实体
        if (!(target is Plant plant)) return;
        // 只对己方植物生效
        if (plant.CurrentFaction != Faction.Plant) return;
        // 必须有实际伤害
        if (damage <= 0) return;

        // 在场己方含护盾队友
        var allies = new List<Plant>();
        foreach (var p in Singleton<PlantingManager>.Instance.ActivePlants)
        {
            if (p == null || p == plant) continue;
            if (p.CurrentFaction != Faction.Plant || p.IsDead) continue;
            if (HasAnyShield(p)) allies.Add(p);
        }
        // With no shielded ally nothing happens, so a plant whose allies have no shield gets no
        // heal.
        if (allies.Count == 0) return;

        // 随机选一个盟友
        Plant randomAlly = allies[Random.Range(0, allies.Count)];

        // 实际消耗的护盾在这里计算
        int shieldCost = Mathf.RoundToInt(damage * (shieldCostPercent / 100f));

        // At 150%, 40 damage rounds to a cost of 60. A donor with only 20 shield gives up 20,
        // which is still above zero, so the heal below is the full 40. Mathf.RoundToInt rounds
        // halves to even, so 2.5 becomes 2.
        int actualShieldConsumed = ConsumeShield(randomAlly, shieldCost);

        if (actualShieldConsumed > 0)
        {
            // 回血量等于被攻击者本次实际损失生命
            int healAmount = Mathf.RoundToInt(damage);
            // The flag is set only for the heal, so a damage event fired synchronously from inside
            // Heal does not start another drain.
            isProcessing = true;
            plant.Heal(healAmount, null);
            isProcessing = false;
            Debug.Log($"[神性构筑•宏观偏析] {plant.ChineseName} 受到{damage}伤害，" +
                      $"从 {randomAlly.ChineseName} 转移{actualShieldConsumed}护盾消耗，回复{healAmount}生命");
        }
    }

    /// <summary>
    /// 判断植物是否拥有任意护盾（HP > 0 即算）
    /// </summary>
    private bool HasAnyShield(Plant plant)
    {
        foreach (var shield in plant.GetAttachedShields())
        {
            if (shield != null && shield.CurrentHP > 0) return true;
        }
        return false;
    }

    /// <summary>
    /// 消耗指定植物的护盾，优先级高的护盾先破
    /// </summary>
    private int ConsumeShield(Plant plant, int amount)
    {
        // A cost of zero drains nothing and so skips the heal; for example, a 0.3-damage hit at
        // 150% rounds to 0.
        if (amount <= 0) return 0;
        int remaining = amount;
        int totalConsumed = 0;

        var shields = plant.GetAttachedShields();

        if (shields.Count > 0)
        {
            // 按优先级降序排序
            var ordered = shields.OrderByDescending(s => s.GetPriority()).ToList();

            // Shields are visited highest priority first. With shields of 50 (priority 2) and 30
            // (priority 1) and a cost of 60, the first is emptied and 10 comes off the second.
            foreach (var shield in ordered)
            {
                if (shield == null || shield.CurrentHP <= 0) continue;
                int consume = Mathf.Min(shield.CurrentHP, remaining);
                shield.ModifyHP(-consume);
                totalConsumed += consume;
                remaining -= consume;
                if (remaining <= 0) break;
            }
        }

        // Returns the amount actually taken, which falls short of the request when the donor's
        // shields run out.
        return totalConsumed;
    }
}
