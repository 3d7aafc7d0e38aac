/*
 * Each zombie that finishes initializing gets a static speed buff of plus or minus speedRange
 * percent, decided by a coin flip. This applies for as long as the enhancement is active.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InterferenceRingSO", menuName = "增强效果/奇物/干扰磁环")]
public class InterferenceRingSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new InterferenceRing(this);
    }
    public float speedRange = 30f;
}

public class InterferenceRing : Enhancement
{
    private float speedRange;
    public InterferenceRing(EnhancementSO template) : base(template)
    { 
        this.speedRange = (template as InterferenceRingSO).speedRange;
    }

    public override void Activate()
    {
        Entity.EntityFullyInitializedEvent += ApplyRandomSpeed;
    }

    public override void Deactivate()
    {
        Entity.EntityFullyInitializedEvent -= ApplyRandomSpeed;
    }
    private void ApplyRandomSpeed(Entity e)
    {
        if (e.CurrentFaction == Faction.Zombie)
        {
            // A Random.value above 0.5 means faster. With the default 30, a zombie gets either +30
            // or -30 percent speed, with about equal odds.
            float speedPercent = UnityEngine.Random.value > 0.5f ? speedRange : -speedRange;
            // The description always shows the magnitude speedRange, and the buff type follows the
            // sign, so a slowed zombie's buff is marked Negative.
            e.ApplyBuff(new Buff
            {
                buffName = "干扰磁环",
                modifiers = new System.Collections.Generic.List<AttributeModifier> { new AttributeModifier(AttributeType.Speed, ModifierType.PercentAdd, speedPercent) },
                duration = 0f,
                isStatic = true,
                stackType = BuffStackType.AddStackAndResetDuration,
                expireType = BuffExpireType.RemoveAll,
                description = "速度" + (speedPercent > 0 ? "增加" : "减少") + $"{speedRange}%",
                buffType = speedPercent > 0 ? BuffType.Positive : BuffType.Negative
            });
        }
    }
}
