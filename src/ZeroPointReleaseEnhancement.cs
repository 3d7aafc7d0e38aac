/*
 * At each battle start while subscribed, gives every active plant a shield of the configured type,
 * sized as a percentage of its total health. hasTriggered is reset in the constructor, Activate
 * and Deactivate. The shield is added at every battle start the instance sees.
 */
using UnityEngine;

/// <summary>
/// 零点解限增强（毁灭路径）
/// 战斗开始时为全体植物附加护盾
/// </summary>
[CreateAssetMenu(fileName = "ZeroPointReleaseEnhancementSO", menuName = "增强效果/毁灭/零点解限")]
public class ZeroPointReleaseEnhancementSO : EnhancementSO
{
    [Header("零点解限配置")]
    [Tooltip("护盾值为生命值的百分比")]
    public float shieldPercentage = 25f;

    [Tooltip("护盾类型")]
    public ShieldType shieldType = ShieldType.Destruction;

    public override Enhancement CreateInstance()
    {
        return new ZeroPointReleaseEnhancement(this);
    }
}

[System.Serializable]
public class ZeroPointReleaseEnhancement : Enhancement
{
    private float shieldPercentage;
    private ShieldType shieldType;
    private bool hasTriggered;

    public ZeroPointReleaseEnhancement(EnhancementSO template) : base(template)
    {
        var so = template as ZeroPointReleaseEnhancementSO;
        shieldPercentage = so.shieldPercentage;
        shieldType = so.shieldType;
        hasTriggered = false;
    }

    public override void Activate()
    {
        BattleEventHandler.OnBattleStart += OnBattleStart;
        hasTriggered = false;
        Debug.Log($"[零点解限] 激活 - 战斗开始时为全体植物附加{shieldPercentage}%生命值的护盾");
    }

    public override void Deactivate()
    {
        BattleEventHandler.OnBattleStart -= OnBattleStart;
        hasTriggered = false;
        Debug.Log($"[零点解限] 停用");
    }

    private void OnBattleStart(BattleConfig battleConfig)
    {
        foreach (var plant in Singleton<PlantingManager>.Instance.ActivePlants)
        {
            // ActivePlants entries are filtered again for null and plant faction.
            if (plant != null && plant.CurrentFaction == Faction.Plant)
            {
                int maxHealth = plant.attributes.totalHealth;
                // Rounded to the nearest integer: 300 health at 25% gives 75, while 2 health gives
                // 0.5, which Mathf.RoundToInt rounds to the even value 0.
                int shieldValue = Mathf.RoundToInt(maxHealth * shieldPercentage / 100f);

                // Zero or negative values are skipped, for example when health or the percentage
                // is 0.
                if (shieldValue > 0)
                {
                    plant.AddShield(shieldType, shieldValue, null);
                    Debug.Log($"[零点解限] 为 {plant.ChineseName} 附加{shieldValue}护盾");
                }
            }
        }
    }
}
