/*
 * When a plant-faction entity takes damage, rolls a chance to spawn a small plant-faction
 * explosion at that plant, dealing the received damage.
 */
using UnityEngine;

[System.Serializable]
public class CounterExplosionSource : Enhancement
{
    private float triggerChance;
    
    public CounterExplosionSource(EnhancementSO template) : base(template)
    {
        var counterTemplate = template as CounterExplosionSourceSO;
        triggerChance = counterTemplate.triggerChance;
    }
    
    public override void Activate()
    {
        EventHandler.DamageReceivedEvent += OnDamageReceived;
        Debug.Log("[反击性爆源] 激活");
    }
    
    public override void Deactivate()
    {
        EventHandler.DamageReceivedEvent -= OnDamageReceived;
        Debug.Log("[反击性爆源] 停用");
    }
    
    private void OnDamageReceived(Entity attacker, Entity target, float damage)
    {
        if (target == null || target.CurrentFaction != Faction.Plant) return;
        // Passes when the roll is at or below triggerChance, so the default 0.3 fires on roughly
        // three hits in ten.
        if (Random.value > triggerChance) return;
        
        Vector2 pos = target.transform.position;
        // The float damage is rounded to the nearest integer, so 12.6 becomes 13; the attacker
        // argument is not used.
        int explosionDamage = Mathf.RoundToInt(damage);
        
        if (ExplosionEffectManager.Instance != null)
        {
            ExplosionEffectManager.Instance.SpawnExplosion(
                EffectType.Bomb_Small,
                explosionDamage,
                Faction.Plant,
                pos,
                pos
            );
        }
    }
}
