/*
 * When an entity dies to explosion damage, rolls a chance to spawn a small plant-faction explosion
 * at the dead entity's position that deals a fraction of the killing blow.
 */
using UnityEngine;

[System.Serializable]
public class ChainDestructionExplosion : Enhancement
{
    private float triggerChance;
    private float damageMultiplier;
    
    public ChainDestructionExplosion(EnhancementSO template) : base(template)
    {
        var chainTemplate = template as ChainDestructionExplosionSO;
        triggerChance = chainTemplate.triggerChance;
        damageMultiplier = chainTemplate.damageMultiplier;
    }
    
    public override void Activate()
    {
        EventHandler.OnEntityKilledEvent += OnEntityKilled;
        Debug.Log("[链式性殒爆] 激活");
    }
    
    public override void Deactivate()
    {
        EventHandler.OnEntityKilledEvent -= OnEntityKilled;
        Debug.Log("[链式性殒爆] 停用");
    }
    
    private void OnEntityKilled(Entity killed, Entity killer, DamageResult damageInfo)
    {
        // Only kills flagged as explosions qualify; every other death returns before any roll.
        if (!damageInfo.IsExplosion) return;
        if (Random.value > triggerChance) return;
        
        Vector2 pos = killed.transform.position;
        // For example, a 120-damage killing blow at 0.15 gives 18 chain damage.
        int chainDamage = Mathf.RoundToInt(damageInfo.Amount * damageMultiplier);
        
        if (ExplosionEffectManager.Instance != null)
        {
            ExplosionEffectManager.Instance.SpawnExplosion(
                EffectType.Bomb_Small,
                chainDamage,
                Faction.Plant,
                pos,
                pos
            );
        }
    }
}
