/*
 * When a friendly plant damages an enemy, deals extra counter damage to that enemy based on
 * shields. The damage is a share of the attacker's own shield total plus an optional share of all
 * friendly plants' shields. That sum is scaled by the global CounterDamageMultiplier attribute,
 * then CounterDamageFromDefensePercent times the target's total defense is added. The
 * shear-structure and solid-solution enhancements change those two attributes. The counter-damage
 * event is raised before the damage is applied, and a CounterShock effect is spawned on the
 * target.
 */
using UnityEngine;

/// <summary>
/// 神性构筑·谐振传递 - 植物的任意单位攻击命中敌人时，获得“反震”效果：
/// 立即对该目标造成值为自身护盾量 60% 的伤害（另可计入全场护盾量，并受反震伤害加成影响）。
/// 该伤害同时计为“反震伤害”。
/// </summary>
[System.Serializable]
public class PreservationResonanceTransferEnhancement : Enhancement
{
    private float selfShieldPercent;
    private float allShieldPercent;

    public PreservationResonanceTransferEnhancement(EnhancementSO template) : base(template)
    {
        var transferTemplate = template as PreservationResonanceTransferEnhancementSO;
        selfShieldPercent = transferTemplate.selfShieldPercent;
        allShieldPercent = transferTemplate.allShieldPercent;
    }

    public override void Activate()
    {
        // 监听伤害事件，当攻击命中时触发反震
        EventHandler.DamageEvent += OnDamageDealt;
        Debug.Log($"[神性构筑•谐振传递] 激活 - 攻击时造成{selfShieldPercent}%自身护盾+{allShieldPercent}%全场护盾的反震伤害");
    }

    public override void Deactivate()
    {
        EventHandler.DamageEvent -= OnDamageDealt;
        Debug.Log("[神性构筑•谐振传递] 停用");
    }

    /// <summary>
    /// 伤害事件处理函数
    /// </summary>
    /// <param name="attacker">攻击者</param>
    /// <param name="target">目标</param>
    /// <param name="damage">伤害值</param>
    private void OnDamageDealt(Entity attacker, Entity target, float damage)
    {
        // 只处理植物攻击
        Plant attackerPlant = attacker as Plant;
        if (attackerPlant == null) return;

        // 只处理己方植物
        if (attackerPlant.CurrentFaction != Faction.Plant) return;

        // 检查目标是否有效
        if (target == null || target.IsDead) return;

        // 检查是否为敌方目标
        if (target.CurrentFaction == attackerPlant.CurrentFaction) return;

        // 计算自身护盾（基于攻击者）
        int totalShieldAmount = GetTotalShieldAmount(attackerPlant);

        // 如果自身护盾为 0 且全场护盾百分比也为 0，则不触发
        if (totalShieldAmount <= 0 && allShieldPercent <= 0) return;

        // === 分别计算自身和全场护盾的伤害 ===
        // 自身护盾伤害部分：使用攻击者的护盾量
        float selfShieldDamage = totalShieldAmount * selfShieldPercent / 100f;

        // 全场护盾伤害部分：如果全场护盾百分比 > 0，则计算全场护盾总量
        float allShieldDamage = 0f;
        // Reached only when the attacker has shield or the field share is on, so the defense-based
        // bonus alone never produces a counter.
        if (allShieldPercent > 0)
        {
            // This total is computed only when its percentage is positive. It includes the
            // attacker's own shields, which are then counted in both parts.
            int totalAllShieldAmount = GetAllPlantsShieldAmount();
            allShieldDamage = totalAllShieldAmount * allShieldPercent / 100f;
        }

        // 最终反震伤害 = 自身护盾伤害 + 全场护盾伤害
        float counterDamage = selfShieldDamage + allShieldDamage;

        // 应用反击伤害乘数
        counterDamage *= Singleton<AttributeManager>.Instance.GetFloatAttribute("CounterDamageMultiplier") / 100f;

        // 防御力相关的额外反震伤害
        counterDamage += Singleton<AttributeManager>.Instance.GetFloatAttribute("CounterDamageFromDefensePercent") / 100f * target.attributes.totalDefense;

        // 只有在伤害 > 0 时才执行反震
        if (counterDamage > 0)
        {
            // 发起反击事件
            EventHandler.CallCounterDamageEvent(attackerPlant, target, counterDamage);
            // 创建 DamageInfo 并调用：反震伤害类型为物理
            DamageInfo counterDamageInfo = DamageInfo.FromFloat(counterDamage, DamageType.Physical);
            // Example: 100 own shield at 60% gives 60. A multiplier attribute of 120 makes that
            // 72, and a defense percent of 60 against a target defense of 50 adds 30, for 102
            // physical damage.
            target.TakeDamage(counterDamageInfo);
            // 播放反震特效
            target.gameObject.SpawnEffect(EffectType.CounterShock);

            Debug.Log($"[神性构筑•谐振传递] {attackerPlant.ChineseName} 对 {target.name} 造成{counterDamage:F1}反震伤害");
        }
    }

    /// <summary>
    /// 获取单位的总护盾量
    /// </summary>
    private int GetTotalShieldAmount(Plant plant)
    {
        // Adds the CurrentHP of every non-null attached shield; a plant with none returns 0.
        int total = 0;
        foreach (var shield in plant.GetAttachedShields())
        {
            if (shield != null) total += shield.CurrentHP;
        }
        return total;
    }

    /// <summary>
    /// 获取全场植物的总护盾量
    /// </summary>
    private int GetAllPlantsShieldAmount()
    {
        // 使用植物管理器获取所有活跃植物
        int totalShield = 0;
        // Counts every active plant in the friendly faction, including the attacker, with no
        // IsDead check.
        foreach (var plant in Singleton<PlantingManager>.Instance.ActivePlants)
        {
            if (plant != null && plant.CurrentFaction == Faction.Plant)
            {
                totalShield += GetTotalShieldAmount(plant);
            }
        }
        return totalShield;
    }
}
