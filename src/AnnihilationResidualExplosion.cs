/*
 * Listens for explosions while active. When an explosion hit no zombie-faction entity, it rolls
 * against a configured chance and, on success, adds that explosion's damage to the grenade charge
 * held by DestructionPathManager.
 */
using UnityEngine;

[System.Serializable]
public class AnnihilationResidualExplosion : Enhancement
{
    private float triggerChance;
    
    public AnnihilationResidualExplosion(EnhancementSO template) : base(template)
    {
        var aoeTemplate = template as AnnihilationResidualExplosionSO;
        // The template must be an AnnihilationResidualExplosionSO; otherwise the as-cast yields
        // null and this read throws.
        triggerChance = aoeTemplate.triggerChance;
    }
    
    public override void Activate()
    {
        EventHandler.OnExplosionEvent += OnExplosion;
        Debug.Log("[歼击性余爆] 激活");
    }
    
    public override void Deactivate()
    {
        EventHandler.OnExplosionEvent -= OnExplosion;
        Debug.Log("[歼击性余爆] 停用");
    }
    
    private void OnExplosion(ExplosionEventData data)
    {
        // A single zombie among the affected entities cancels the charge; null entries are
        // skipped.
        bool hitZombie = false;
        foreach (var entity in data.AffectedEntities)
        {
            if (entity != null && entity.CurrentFaction == Faction.Zombie)
            {
                hitZombie = true;
                break;
            }
        }
        if (hitZombie) return;
        
        // The charge fires when the roll is at or below the chance, so 0.5 charges about half of
        // the zombie-free explosions.
        if (Random.value <= triggerChance && DestructionPathManager.Instance != null)
        {
            DestructionPathManager.Instance.ChargeGrenade(data.Damage);
            Debug.Log($"[歼击性余爆] 为掷弹充能 {data.Damage}");
        }
    }
}
