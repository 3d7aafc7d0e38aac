/*
 * While active, each explosion heals every plant-faction entity it affected. Healing that would
 * push a plant past its total health is pooled across all plants, and part of that pool is turned
 * into grenade charge.
 */
using UnityEngine;

[System.Serializable]
public class BloodEnergyConservation : Enhancement
{
    private float healPercent;
    private float maxHealPercent;
    private float overflowChargePercent;
    
    public BloodEnergyConservation(EnhancementSO template) : base(template)
    {
        // Requires a BloodEnergyConservationSO template; any other type makes the cast null and
        // the next read throw.
        var modifierTemplate = template as BloodEnergyConservationSO;
        healPercent = modifierTemplate.healPercent;
        maxHealPercent = modifierTemplate.maxHealPercent;
        overflowChargePercent = modifierTemplate.overflowChargePercent;
    }
    
    public override void Activate()
    {
        EventHandler.OnExplosionEvent += OnExplosion;
        Debug.Log("[血能转质守恒式] 激活");
    }
    
    public override void Deactivate()
    {
        EventHandler.OnExplosionEvent -= OnExplosion;
        Debug.Log("[血能转质守恒式] 停用");
    }
    
    private void OnExplosion(ExplosionEventData data)
    {
        int overflowHeal = 0;
        
        foreach (var entity in data.AffectedEntities)
        {
            if (entity == null || entity.CurrentFaction != Faction.Plant) continue;
            
            // The heal is a share of the explosion damage, capped by a share of the plant's total
            // health. For example, damage 200 at 0.1 gives 20, a 300-health plant at 0.1 caps at
            // 30, so 20 is healed.
            int healAmount = Mathf.RoundToInt(data.Damage * healPercent);
            int maxHealAmount = Mathf.RoundToInt(entity.attributes.totalHealth * maxHealPercent);
            healAmount = Mathf.Min(healAmount, maxHealAmount);
            
            int currentHealth = entity.CurrentHealth;
            int maxHealth = entity.attributes.totalHealth;
            int healTotal = currentHealth + healAmount;
            
            // Overflow is measured against health before this heal and summed over all plants; for
            // example, 290 + 20 against a maximum of 300 adds 10.
            if (healTotal > maxHealth)
            {
                int overflow = healTotal - maxHealth;
                overflowHeal += overflow;
            }
            
            if (healAmount > 0)
            {
                entity.Heal(healAmount, null);
            }
        }
        
        if (overflowHeal > 0)
        {
            // Rounding happens once, on the pooled sum: 10 overflow at 0.35 gives 3.5, which
            // rounds to 4.
            int chargeAmount = Mathf.RoundToInt(overflowHeal * overflowChargePercent);
            if (chargeAmount > 0 && DestructionPathManager.Instance != null)
            {
                DestructionPathManager.Instance.ChargeGrenade(chargeAmount);
                Debug.Log($"[血能转质守恒式] 溢出治疗{overflowHeal}，为掷弹充能{chargeAmount}");
            }
        }
    }
}
