/*
 * Counts zombie kills that pass a random chance during a battle. When the battle ends, it pays out
 * CosmicFragment items equal to the count times the price, then resets the count.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EatEatEatSO", menuName = "增强效果/奇物/吃吃吃")]
public class EatEatEatSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new EatEatEat(this);
    }

    public float chance = 0.1f;
    public int price = 5;
}
public class EatEatEat : CurioEnhancement
{
    private float chance;
    private int price;

    /// <summary>
    /// Running count of successful rolls in the current battle; only OnBattleEnd clears it.
    /// </summary>
    private int tacoCount;
    public EatEatEat(EnhancementSO template) : base(template)
    {
        var s = template as EatEatEatSO;
        this.chance = s.chance;
        this.price = s.price;
    }

    public override void Activate()
    {
        EventHandler.OnEntityKilledEvent += OnEntityKilledEvent;
        BattleEventHandler.OnBattleEnd += OnBattleEnd;
    }

    public override void Deactivate()
    {
        EventHandler.OnEntityKilledEvent -= OnEntityKilledEvent;
        BattleEventHandler.OnBattleEnd -= OnBattleEnd;
    }

    private void OnEntityKilledEvent(Entity killed, Entity killer, DamageResult damageResult)
    {
        if (killed.CurrentFaction == Faction.Zombie)
            if (Random.value <= chance)
                tacoCount++;
    }
    private void OnBattleEnd()
    {
        // With the default price of 5, seven successful rolls give 35 fragments. With no rolls,
        // AddItem is still called, with 0.
        ItemManager.Instance.AddItem("CosmicFragment", tacoCount * price);
        tacoCount = 0;
    }
}
