/*
 * Adds a configurable amount to the integer attribute ChooseBlsResetCount while active, and
 * removes it on deactivation. Both calls key the modifier by this instance's uniqueId, so the
 * remove call targets the same entry the add call created.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BlessingChoiceCountModifier", menuName = "Enhancements/BlessingChoiceCountModifier")]
public class AdventurerNotebookEnhancementSO : EnhancementSO
{
    [Header("变化数量配置")]
    public int Amount = 1;

    public override Enhancement CreateInstance()
    {
        return new AdventurerNoteboteEnhancement(this);
    }
}
public class AdventurerNoteboteEnhancement : Enhancement
{
    private AdventurerNotebookEnhancementSO _mySettings;

    public AdventurerNoteboteEnhancement(AdventurerNotebookEnhancementSO settings)
        : base(settings)
    {
        // The typed settings are kept so Activate and Deactivate can read Amount and
        // enhancementName later without casting again.
        _mySettings = settings;
    }

    public override void Activate()
    {
        // With no AttributeManager the effect logs an error and is never applied. Deactivate makes
        // the same check and quietly returns.
        if (AttributeManager.Instance == null)
        {
            Debug.LogError("[ReduceChoiceCount] AttributeManager 不存在！无法激活效果。");
            return;
        }

        Debug.Log($"[Enhancement] 激活: {_mySettings.enhancementName}, 增加 {_mySettings.Amount} 次重置机会");

        AttributeManager.Instance.AddIntModifier(
            "ChooseBlsResetCount",
            _mySettings.Amount,
            this.uniqueId
        );
    }

    public override void Deactivate()
    {
        if (AttributeManager.Instance == null) return;

        Debug.Log($"[Enhancement] 停用: {_mySettings.enhancementName}");

        AttributeManager.Instance.RemoveIntModifier(
            "ChooseBlsResetCount",
            this.uniqueId
        );
    }
}
