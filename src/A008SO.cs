/*
 * Gives every active plant a percent speed buff at the start of each battle and strips it from any
 * plant that takes damage. Activate subscribes both handlers and builds the one Buff object that
 * Apply hands to each plant. OnHit finds that buff again by its buffName, so the name must stay
 * the same on both sides.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "A008SO", menuName = "增强效果/奇物/A008")]
public class A008SO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new A008(this);
    }
    public float speedAdd = 100;
}

public class A008 : CurioEnhancement
{
    public Buff buff;
    private float speedAdd = 100f;
    public A008(EnhancementSO template) : base(template)
    {
        speedAdd = (template as A008SO).speedAdd;
    }
    public override void Activate()
    {
        BattleEventHandler.OnBattleStart += Apply;
        EventHandler.DamageReceivedEvent += OnHit;
        buff = new Buff
        {
            buffName = "A008",
            modifiers = new System.Collections.Generic.List<AttributeModifier>
                {
                    new AttributeModifier(AttributeType.Speed, ModifierType.PercentAdd, speedAdd, -1f)
                },
            description = $"速度提高{speedAdd}%",
            duration = 0,
            isStatic = true,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.ResetDuration,
            expireType = BuffExpireType.RemoveAll
        };
    }

    private void Apply(BattleConfig battleConfig)
    {
        foreach (var p in PlantingManager.Instance.GetAllActivePlants())
        {
            p.ApplyBuff(buff);
        }
    }
    private void OnHit(Entity attacker, Entity target, float damage)
    {
        // Any damage event whose target is a plant removes the buff, whatever the attacker or
        // amount. The plant only gets it back at the next battle start.
        if (target.CurrentFaction == Faction.Plant)
            target.RemoveBuffByName(buff.buffName);
    }

    public override void Deactivate()
    {
        BattleEventHandler.OnBattleStart -= Apply;
        EventHandler.DamageReceivedEvent -= OnHit;
    }
}
