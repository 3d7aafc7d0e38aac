/// <summary>
/// At each battle start, gives every active plant in the friendly faction a shield of the
/// configured type worth a percentage of its total health. Activate and Deactivate add and remove
/// the battle-start listener, so only battles that begin while the enhancement is active are
/// affected.
/// </summary>
[System.Serializable]
public class PreservationSentryEnhancement : Enhancement
{
    private float shieldPercentage;
    private ShieldType shieldType;

    public PreservationSentryEnhancement(EnhancementSO template) : base(template)
    {
        var sentryTemplate = template as PreservationSentryEnhancementSO;
        shieldPercentage = sentryTemplate.shieldPercentage;
        shieldType = sentryTemplate.shieldType;
    }

    public override void Activate()
    {
        // 监听战斗开始事件
        BattleEventHandler.OnBattleStart += OnBattleStart;

        UnityEngine.Debug.Log($"[构筑•哨戒] 激活 - 战斗开始时为全体植物附加{shieldPercentage}%生命值的护盾");
    }

    public override void Deactivate()
    {
        // 取消监听
        BattleEventHandler.OnBattleStart -= OnBattleStart;

        UnityEngine.Debug.Log("[构筑•哨戒] 停用");
    }

    /// <summary>
    /// 战斗开始事件处理
    /// </summary>
    private void OnBattleStart(BattleConfig battleConfig)
    {
        // 为全体友军植物附加护盾
        foreach (var plantInstance in Singleton<PlantingManager>.Instance.ActivePlants)
        {
            if (plantInstance != null && plantInstance.CurrentFaction == Faction.Plant)
            {
                // 计算护盾值（基于最大生命值）
                int shieldValue = UnityEngine.Mathf.RoundToInt(plantInstance.attributes.totalHealth * (shieldPercentage / 100f));

                // At 25%, a plant with 200 total health gets 50 shield. With 3 health, 0.75 rounds
                // to 1, while 1 health gives 0 and adds no shield.
                if (shieldValue > 0)
                {
                    // 使用AddShield方法添加可配置类型的护盾
                    plantInstance.AddShield(shieldType, shieldValue);
                    UnityEngine.Debug.Log($"[构筑•哨戒] 为 {plantInstance.ChineseName} 附加{shieldValue}护盾");
                }
            }
        }
    }
}
