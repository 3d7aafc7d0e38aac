/*
 * While subscribed to the global damage calculator event, gives damage from a plant-faction source
 * to a zombie-faction target a chance to put one Aha mark on the target.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Elation_FarewellToArms", menuName = "增强效果/欢愉/《永别了，武器》")]
public class ElationFarewellToArmsEnhancementSO:EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationFarewellToArmsEnhancement(this);
    public float procChance = 15f;
}

[System.Serializable]
public class ElationFarewellToArmsEnhancement : Enhancement
{
    private float procChance;
    public ElationFarewellToArmsEnhancement(EnhancementSO t) : base(t)
    {
        procChance = ((ElationFarewellToArmsEnhancementSO)t).procChance;
    }
    public override void Activate()
    {
        EventHandler.DamageCalculatorEvent += OnDamage;
    }
    public override void Deactivate()
    {
        EventHandler.DamageCalculatorEvent -= OnDamage;
    }
    private void OnDamage(DamageResult result)
    {
        // Missing source or target entities are ignored before the faction checks.
        if (result.Source == null || result.Source.CurrentFaction != Faction.Plant) return;
        if (result.Target == null || result.Target.CurrentFaction != Faction.Zombie) return;
        // procChance is on a 0–100 scale. Random.value lies in [0,1], so with the default 15 a
        // roll of 0.2 gives 20 and returns, while a roll of 0.1 gives 10 and goes on.
        if (Random.value * 100f > procChance) return;
        // The null-conditional skips the mark when no ElationPathManager instance exists.
        Singleton<ElationPathManager>.Instance?.ApplyAhaMark(result.Target, 1);
    }
}
