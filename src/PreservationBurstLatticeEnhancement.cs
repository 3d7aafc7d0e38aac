/*
 * Gives a plant a timed attack and defense buff each time one of its shields breaks. Only
 * shield-broken events are handled, and each one builds a fresh buff from values copied from the
 * template. Deactivate only unsubscribes, so buffs already applied are left in place.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 星间构筑•迸裂晶格 - 修饰实例
/// 法则效果：植物护盾破碎后临时提升攻防
/// </summary>
[System.Serializable]
public class PreservationBurstLatticeEnhancement : Enhancement
{
    private float attackBonus;
    private float defenseBonus;
    private float duration;

    public PreservationBurstLatticeEnhancement(EnhancementSO template) : base(template)
    {
        PreservationBurstLatticeEnhancementSO so = template as PreservationBurstLatticeEnhancementSO;
        attackBonus = so.attackBonus;
        defenseBonus = so.defenseBonus;
        duration = so.duration;
    }

    public override void Activate()
    {
        // 监听护盾破碎事件
        EventHandler.OnShieldBrokenEvent += OnShieldBroken;
        Debug.Log($"[星间构筑•迸裂晶格] 激活 - 护盾破碎时攻击+{attackBonus}%、防御+{defenseBonus}%，持续{duration}秒");
    }

    public override void Deactivate()
    {
        // 取消监听护盾破碎事件
        EventHandler.OnShieldBrokenEvent -= OnShieldBroken;
        Debug.Log($"[星间构筑•迸裂晶格] 停用");
    }

    private void OnShieldBroken(Entity entity, Shield shield)
    {
        // Non-plant entities are ignored; any single shield break triggers, even if the plant
        // still holds other shields.
        if (entity is not Plant plant) return;

        // 应用攻防加成Buff
        Buff bonusBuff = new Buff
        {
            buffName = "星间构筑•迸裂晶格",
            description = $"攻击力提升{attackBonus}%",
            isStatic = false,
            duration = duration,
            remainingDuration = duration,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.ResetDuration,
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.Attack, ModifierType.PercentAdd, attackBonus),
                new AttributeModifier(AttributeType.Defense, ModifierType.PercentAdd, defenseBonus)
            }
        };

        // Both modifiers use PercentAdd: the defaults of 100 mean +100% attack and +100% defense
        // for 5 seconds.
        plant.ApplyBuff(bonusBuff);
        Debug.Log($"[星间构筑•迸裂晶格] {plant.ChineseName} 护盾破碎，获得强化效果{duration}秒");
    }
}
