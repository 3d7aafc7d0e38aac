/*
 * While active, reflects part of the damage a plant takes back onto the zombie that dealt it. The
 * reflected amount is damage times reflectPercent / 100, rounded to the nearest integer. It is
 * dealt as DamageType.None, with the plant passed to DamageInfo.FromInt.
 */
using UnityEngine;

/// <summary>
/// 荆棘Ⅲ的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "荆棘Ⅲ", menuName = "增强效果/奇物/荆棘Ⅲ")]
public class ThornsEnhancementSO : EnhancementSO
{
    [Header("荆棘Ⅲ配置")]
    [Range(0, 100)]
    public float reflectPercent = 10f;
    
    public override Enhancement CreateInstance()
    {
        return new ThornsEnhancement(this);
    }
}

/// <summary>
/// 荆棘Ⅲ实现
/// 植物受伤后，攻击者受到植物自身受到伤害的10%伤害
/// </summary>
public class ThornsEnhancement : CurioEnhancement
{
    private float reflectPercent;
    
    public ThornsEnhancement(EnhancementSO template) : base(template)
    {
        var thornsTemplate = template as ThornsEnhancementSO;
        reflectPercent = thornsTemplate.reflectPercent;
    }
    
    public override void Activate()
    {
        EventHandler.DamageReceivedEvent += OnDamageReceived;
    }
    
    public override void Deactivate()
    {
        EventHandler.DamageReceivedEvent -= OnDamageReceived;
    }
    
    private void OnDamageReceived(Entity attacker, Entity target, float damage)
    {
        // If either the attacker or the target is missing, the handler ends without reflecting.
        if (attacker == null || target == null) return;
        
        // 目标是植物，攻击者是僵尸时触发反伤
        if (target is Plant && attacker is Zombie)
        {
            // Example with reflectPercent 10: 37 damage gives 3.7, rounded to 4. 4 damage gives
            // 0.4, rounded to 0, so nothing is reflected.
            float reflectDamage = damage * (reflectPercent / 100f);
            int finalDamage = Mathf.RoundToInt(reflectDamage);
            
            if (finalDamage > 0)
            {
                var dmgInfo = DamageInfo.FromInt(finalDamage, DamageType.None, target);
                attacker.TakeDamage(dmgInfo);
                Debug.Log($"[荆棘Ⅲ] 反伤 {finalDamage} 给 {attacker.gameObject.name}");
            }
        }
    }
}
