/*
 * A ScriptableObject and its runtime enhancement for counter damage. CreateInstance copies the
 * asset's percentage into a new runtime object. While active, each EventHandler.DamageEvent in
 * which a living attacker hits a Plant-faction Plant deals counter damage based on the plant's
 * current total shield plus a share of its defense. The counter hit goes through the attacker's
 * TakeDamage with no source, and then a counter event and a visual effect follow.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "神性构筑•超静定场", menuName = "增强效果/存护/神性构筑•超静定场")]
public class PreservationSuperstaticFieldEnhancementSO : EnhancementSO
{
    [Header("超静定场配置")]
    [Tooltip("反震伤害为护盾量的百分比")]
    public float counterDamagePercent = 180f;

    public override Enhancement CreateInstance()
    {
        return new PreservationSuperstaticFieldEnhancement(this);
    }
}

[System.Serializable]
public class PreservationSuperstaticFieldEnhancement : Enhancement
{
    private float counterDamagePercent;

    public PreservationSuperstaticFieldEnhancement(EnhancementSO template) : base(template)
    {
        var config = template as PreservationSuperstaticFieldEnhancementSO;
        this.counterDamagePercent = config.counterDamagePercent;
    }

    public override void Activate()
    {
        EventHandler.DamageEvent += OnDamageDealt;
        
        Debug.Log($"[神性构筑•超静定场] 激活 - 受击后对攻击者造成{counterDamagePercent}%护盾量的反震伤害");
    }

    public override void Deactivate()
    {
        EventHandler.DamageEvent -= OnDamageDealt;
       
        Debug.Log($"[神性构筑•超静定场] 停用");
    }

    private void OnDamageDealt(Entity attacker, Entity target, float damage)
    {
        // 检查受击者是否为植物
        if (!(target is Plant plant))
            return;

        // 只对植物生效
        if (plant.CurrentFaction != Faction.Plant)
            return;

        // 攻击者必须存在且未死亡
        if (attacker == null || attacker.IsDead)
            return;

        // 获取受击时植物的护盾总量
        int shieldAmount = GetTotalShieldAmount(plant);
        // A plant with no shield triggers nothing, even when the defense term alone would be
        // positive.
        if (shieldAmount <= 0)
            return;

        // 计算反震伤害 = 护盾量 * 百分比
        float counterDamage = shieldAmount * counterDamagePercent / 100f;

     

        //调整系数
        float counterDamageMultiplier = Singleton<AttributeManager>.Instance.GetFloatAttribute("CounterDamageMultiplier");
        // CounterDamageMultiplier is a percentage scale: 100 keeps the value and 0 cancels the
        // shield part. The defense term added next is not scaled by it.
        counterDamage *= counterDamageMultiplier / 100f;

        //叠加基础值
        float counterDamageFromDefensePercent = Singleton<AttributeManager>.Instance.GetFloatAttribute("CounterDamageFromDefensePercent");
        // Worked example: 100 shield at 180 percent gives 180, a scale of 100 keeps it at 180, and
        // CounterDamageFromDefensePercent 50 on totalDefense 40 adds 20, for a total of 200.
        counterDamage += counterDamageFromDefensePercent / 100f * target.attributes.totalDefense;

        if (counterDamage > 0)
        {
            // 对攻击者造成反震伤害
            DamageInfo damageInfo = DamageInfo.FromFloat(counterDamage, DamageType.Physical, source: null);
            attacker.TakeDamage(damageInfo);

            // 发送反震事件（用于特效播放）
            EventHandler.CallCounterDamageEvent(plant, attacker, counterDamage);

            attacker.gameObject.SpawnEffect(EffectType.CounterShock);

            Debug.Log($"[神性构筑•超静定场] {plant.ChineseName} 对 {attacker.name} 造成{counterDamage:F1}反震伤害");
        }
    }

    /// <summary>
    /// Sums CurrentHP over all non-null attached shields; an empty list gives 0.
    /// </summary>
    private int GetTotalShieldAmount(Plant plant)
    {
        int totalShield = 0;
        foreach (var shield in plant.GetAttachedShields())
        {
            if (shield != null)
            {
                totalShield += shield.CurrentHP;
            }
        }
        return totalShield;
    }
}
