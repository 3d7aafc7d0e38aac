/*
 * Gives each plant or zombie an attack buff as it finishes initializing. The buff's size depends
 * on how many three-star blessings the player holds at that moment. The count is taken again in
 * every EntityFullyInitializedEvent callback, so blessings gained later only affect entities
 * initialized afterwards. The count becomes the buff's currentStacks, and each buff carries a
 * PercentAdd Attack modifier of attackBoostPerBlessing (15 by default on the SO). When no
 * three-star blessing is held, or the entity is neither a plant nor a zombie, nothing is applied.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 共鸣撕裂器的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "共鸣撕裂器", menuName = "增强效果/奇物/共鸣撕裂器")]
public class ResonanceSplitterEnhancementSO : EnhancementSO
{
    [Header("共鸣撕裂器配置")]
    public float attackBoostPerBlessing = 15f;
    
    public override Enhancement CreateInstance()
    {
        return new ResonanceSplitterEnhancement(this);
    }
}

/// <summary>
/// 共鸣撕裂器实现
/// 每一个三星祝福使你的单位增加%15攻击力
/// </summary>
public class ResonanceSplitterEnhancement : CurioEnhancement
{
    /// <summary>
    /// Copied from the template at construction. Changes to the SO asset after that do not reach an
    /// existing instance.
    /// </summary>
    private float attackBoostPerBlessing;
    private string plantBuffName = "共鸣撕裂器";
    private string zombieBuffName = "共鸣撕裂器";
    
    public ResonanceSplitterEnhancement(EnhancementSO template) : base(template)
    {
        var resonanceTemplate = template as ResonanceSplitterEnhancementSO;
        attackBoostPerBlessing = resonanceTemplate.attackBoostPerBlessing;
    }
    
    public override void Activate()
    {
        EventHandler.EntityFullyInitializedEvent += OnEntityInitialized;
    }
    
    public override void Deactivate()
    {
        EventHandler.EntityFullyInitializedEvent -= OnEntityInitialized;
    }
    
    private void OnEntityInitialized(Entity entity)
    {
        var playerBlessings = BlessingManager.Instance.GetPlayerBlessings();
        int threeStarCount = 0;
        foreach (var b in playerBlessings)
        {
            if (b.rarity == BlsRarity.ThreeStar)
            {
                threeStarCount++;
            }
        }
        
        // With zero three-star blessings, no buff is built. For example, holding three three-star
        // blessings applies one buff with currentStacks 3 and maxStacks 999.
        if (threeStarCount > 0)
        {
            ApplyBuffToEntity(entity, threeStarCount);
        }
    }
    
    private void ApplyBuffToEntity(Entity entity, int count)
    {
        // The plant and zombie branches build identical buffs under the same name string. An
        // entity of any other type gets no buff, even when the count is positive.
        if (entity is Plant)
        {
            // 基于持有的三星祝福数量应用等比攻击力增益
            Buff buff = new Buff
            {
                buffName = plantBuffName,
                description = $"攻击力提升{attackBoostPerBlessing}%",
                isStatic = true,
                duration = 0,
                remainingDuration = 0,
                currentStacks = count,
                maxStacks = 999,
                stackType = BuffStackType.Independent,
                expireType = BuffExpireType.RemoveAll,
                modifiers = new List<AttributeModifier>
                {
                    new AttributeModifier(AttributeType.Attack, ModifierType.PercentAdd, attackBoostPerBlessing)
                }
            };
            entity.ApplyBuff(buff);
        }
        else if (entity is Zombie)
        {
            Buff buff = new Buff
            {
                buffName = zombieBuffName,
                description = $"攻击力提升{attackBoostPerBlessing}%",
                isStatic = true,
                duration = 0,
                remainingDuration = 0,
                currentStacks = count,
                maxStacks = 999,
                stackType = BuffStackType.Independent,
                expireType = BuffExpireType.RemoveAll,
                modifiers = new List<AttributeModifier>
                {
                    new AttributeModifier(AttributeType.Attack, ModifierType.PercentAdd, attackBoostPerBlessing)
                }
            };
            entity.ApplyBuff(buff);
        }
    }
}
