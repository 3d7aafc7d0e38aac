/*
 * While active, gives any target in the friendly faction a shield of the configured type worth a
 * percentage of each hit it takes, listening on the damage-received event.
 */
using UnityEngine;

[System.Serializable]
public class PreservationMendingEnhancement : Enhancement
{
    private float shieldPercentOfDamage;
    private ShieldType shieldType;

    public PreservationMendingEnhancement(EnhancementSO template) : base(template)
    {
        var mendingTemplate = template as PreservationMendingEnhancementSO;
        shieldPercentOfDamage = mendingTemplate.shieldPercentOfDamage;
        shieldType = mendingTemplate.shieldType;
    }

    public override void Activate()
    {
        EventHandler.DamageReceivedEvent += OnDamageReceived;
        Debug.Log($"[构筑•弥合] 激活 - 植物本体受到攻击时获得{shieldPercentOfDamage}%伤害的护盾");
    }

    public override void Deactivate()
    {
        EventHandler.DamageReceivedEvent -= OnDamageReceived;
        Debug.Log("[构筑•弥合] 停用");
    }

    private void OnDamageReceived(Entity attacker, Entity target, float damage)
    {
        // 只处理玩家植物阵营
        if (target.CurrentFaction != Faction.Plant) return;

        // 只处理有伤害的情况
        if (damage <= 0) return;

        // 计算护盾值
        int shieldAmount = Mathf.RoundToInt(damage * (shieldPercentOfDamage / 100f));

        // The amount is rounded to the nearest integer, so at 12% a 50-damage hit yields 6 shield,
        // while a 4-damage hit yields 0 and adds nothing.
        if (shieldAmount > 0)
        {
            target.AddShield(shieldType, shieldAmount);
            Debug.Log($"[构筑•弥合] {target} 受到{damage}伤害，获得{shieldAmount}护盾");
        }
    }
}
