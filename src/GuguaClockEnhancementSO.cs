/*
 * Combines several penalties in one curio. On activation it cuts the health of every saved plant
 * once, raises shop prices, and sets zero multipliers on battle and mini-game fragment rewards.
 * From then on, each plant that finishes initializing gets a negative buff to attack, defense and
 * level. Deactivate removes the event handler and the three attribute entries, but health already
 * lost and buffs already applied are left as they are.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "钟呱咕", menuName = "增强效果/奇物/钟呱咕")]
public class GuguaClockEnhancementSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new GuguaClockEnhancement(this);
    }

    /// <summary>
    /// The defaults are negative and are passed to the modifiers as they stand, with no sign
    /// change.
    /// </summary>
    public float attackReduction = -20;
    public float defenseReduction = -20;
    public int levelReduction = -5;
    public float healthLossPercent = 50;
    public float priceIncreasePercent = 50;
}
public class GuguaClockEnhancement : CurioEnhancement
{
    public float attackReduction;
    public float defenseReduction;
    public int levelReduction;
    public float healthLossPercent;
    public float priceIncreasePercent;

    public GuguaClockEnhancement(EnhancementSO template) : base(template)
    {
        var s = template as GuguaClockEnhancementSO;
        attackReduction = s.attackReduction;
        defenseReduction = s.defenseReduction;
        this.levelReduction = s.levelReduction;
        this.healthLossPercent = s.healthLossPercent;
        this.priceIncreasePercent = s.priceIncreasePercent;
    }

    public override void Activate()
    {
        EventHandler.EntityFullyInitializedEvent += OnEntityInitialized;

        var plantDataManager = GlobalPlantDataManager.Instance;

        foreach (var savedPlant in plantDataManager.savedPlants)
        {
            if (savedPlant.currentHealth > 0)
            {
                // This cut happens once, at activation, and is rounded like the other losses. At
                // 50 percent, 40 health loses 20 and ends at 20; plants already at zero are
                // skipped.
                int loss = Mathf.RoundToInt(savedPlant.currentHealth * healthLossPercent / 100f);
                savedPlant.currentHealth = Mathf.Max(savedPlant.currentHealth - loss, 0);
                Debug.Log($"[衰变咕呱钟] 植物 {savedPlant.plantId} 失去 {loss} 生命值，当前生命值：{savedPlant.currentHealth}");
            }
        }

        AttributeManager.Instance.AddFloatMultiplier("ShopPriceMultiplier", (100 + priceIncreasePercent) / 100f, this.uniqueId);
        // All three attribute entries share uniqueId as their key, which is the key Deactivate
        // uses to remove them.
        AttributeManager.Instance.AddIntMultiplier("EnableBattleFragmentReward", multiplier: 0f, this.uniqueId);
        AttributeManager.Instance.AddIntMultiplier("MiniGameFragmentReward", multiplier: 0f, this.uniqueId);
    }

    public override void Deactivate()
    {
        EventHandler.EntityFullyInitializedEvent -= OnEntityInitialized;

        AttributeManager.Instance.RemoveFloatMultiplier("ShopPriceMultiplier", this.uniqueId);
        AttributeManager.Instance.RemoveIntMultiplier("EnableBattleFragmentReward", this.uniqueId);
        AttributeManager.Instance.RemoveIntMultiplier("MiniGameFragmentReward", this.uniqueId);
    }

    private void OnEntityInitialized(Entity entity)
    {
        // Only plant entities get the buff. Plants that were initialized before Activate are not
        // reached by this handler.
        if (entity.CurrentFaction == Faction.Plant)
        {
            ApplyAttackReduction(entity);
        }
    }

    private void ApplyAttackReduction(Entity entity)
    {
        // A new Buff is built for every plant, with Independent stacking. With the defaults it
        // carries -20 percent attack, -20 percent defense and -5 flat level.
        var reductionBuff = new Buff
        {
            buffName = "钟呱咕",
            description = $"攻击力减少{attackReduction}%，防御力减少{defenseReduction}，等级降低{levelReduction}",
            isStatic = true,
            duration = 0f,
            remainingDuration = 0f,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.Independent,
            expireType = BuffExpireType.RemoveAll,
            buffType = BuffType.Negative,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.Attack, ModifierType.PercentAdd, attackReduction),
                new AttributeModifier(AttributeType.Defense, ModifierType.PercentAdd, defenseReduction),
                new AttributeModifier(AttributeType.Level, ModifierType.FlatAdd, levelReduction)
            }
        };

        entity.ApplyBuff(reductionBuff);
    }
}
