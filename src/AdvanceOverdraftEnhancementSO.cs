/*
 * Grants a one-time stack of CosmicFragment items when activated, and registers a global
 * fragment-gain multiplier for as long as the curio stays active. Deactivate only removes the
 * multiplier, so the fragments already granted stay with the player.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "提前透支Enhancement", menuName = "增强效果/奇物/提前透支")]
public class AdvanceOverdraftEnhancementSO : EnhancementSO
{
    [Header("提前透支配置")]
    public int immediateFragments = 500;
    public float fragmentGainReduction = 50f;

    public override Enhancement CreateInstance()
    {
        return new AdvanceOverdraftEnhancement(this);
    }
}

public class AdvanceOverdraftEnhancement : CurioEnhancement
{
    private int immediateFragments;
    private float fragmentGainReduction;

    public AdvanceOverdraftEnhancement(EnhancementSO template) : base(template)
    {
        var settings = template as AdvanceOverdraftEnhancementSO;
        this.immediateFragments = settings.immediateFragments;
        this.fragmentGainReduction = settings.fragmentGainReduction;
    }

    public override void Activate()
    {
        ItemManager.Instance.AddItem("CosmicFragment", immediateFragments);

        // The percent is turned into a factor, so the default 50 gives 0.5. The entry is keyed by
        // uniqueId, so Deactivate removes only this instance's entry.
        AttributeManager.Instance.AddFloatMultiplier("GlobalFragmentGainMultiplier", fragmentGainReduction / 100f, this.uniqueId);

        Debug.Log($"[提前透支] 立即获得 {immediateFragments} 碎片,后续获取降低 {fragmentGainReduction}%");
    }

    public override void Deactivate()
    {
        AttributeManager.Instance.RemoveFloatMultiplier("GlobalFragmentGainMultiplier", this.uniqueId);
    }
}
