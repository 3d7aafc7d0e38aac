/*
 * Whenever a plant-faction entity gains a shield, adds the full shield amount to the grenade
 * charge and heals that plant by a fixed share of its total health.
 */
using UnityEngine;

[System.Serializable]
public class ChargingPlantContact : Enhancement
{
    private float healthRestorePercent;
    
    public ChargingPlantContact(EnhancementSO template) : base(template)
    {
        var protectionTemplate = template as ChargingPlantContactSO;
        healthRestorePercent = protectionTemplate.healthRestorePercent;
    }
    
    public override void Activate()
    {
        EventHandler.OnShieldGainedEvent += OnShieldGained;
        Debug.Log("[充能性植触] 激活");
    }
    
    public override void Deactivate()
    {
        EventHandler.OnShieldGainedEvent -= OnShieldGained;
        Debug.Log("[充能性植触] 停用");
    }
    
    private void OnShieldGained(Entity entity, Entity provider, int shieldAmount)
    {
        if (entity == null || entity.CurrentFaction != Faction.Plant) return;
        
        // The heal below still happens when no DestructionPathManager exists; only the charge is
        // skipped.
        if (DestructionPathManager.Instance != null)
        {
            DestructionPathManager.Instance.ChargeGrenade(shieldAmount);
        }
        
        // For example, 400 total health at 0.05 heals 20; with the asset's default share of 0,
        // nothing is restored.
        int healAmount = Mathf.RoundToInt(entity.attributes.totalHealth * healthRestorePercent);
        entity.Heal(healAmount);
    }
}
