/*
 * On activation, lifts the ElationMarkMaxStacks int attribute up to a configured cap, and removes
 * that lift on deactivation.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Elation_CrimeAndPunishment", menuName = "增强效果/欢愉/《罪与罚》")]
public class ElationCrimeAndPunishmentEnhancementSO:EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationCrimeAndPunishmentEnhancement(this);
    [Tooltip("印记叠加层数上限")]
    public int markMaxStacks = 8;
}

[System.Serializable]
public class ElationCrimeAndPunishmentEnhancement : Enhancement
{
    private int markMaxStacks;
    public ElationCrimeAndPunishmentEnhancement(EnhancementSO t) : base(t)
    {
        markMaxStacks = ((ElationCrimeAndPunishmentEnhancementSO)t).markMaxStacks;
    }
    public override void Activate()
    {
        int current = Singleton<AttributeManager>.Instance
            .GetIntAttribute("ElationMarkMaxStacks");
        // Adds only the shortfall. With the attribute at 5 and markMaxStacks 8, delta is 3; at 8
        // or above nothing is added, so the value is never lowered. The current value is read at
        // activation, so it includes modifiers already present then.
        int delta = markMaxStacks - current;
        if (delta > 0)
            Singleton<AttributeManager>.Instance.AddIntModifier(
                "ElationMarkMaxStacks", delta, uniqueId);
    }
    /// <summary>
    /// Removal is keyed by uniqueId and runs whether or not Activate added a modifier.
    /// </summary>
    public override void Deactivate()
    {
        Singleton<AttributeManager>.Instance.RemoveIntModifier(
            "ElationMarkMaxStacks", uniqueId);
    }
}
