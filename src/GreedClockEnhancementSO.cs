/*
 * Raises shop prices while active by registering a ShopPriceMultiplier factor under this
 * instance's uniqueId. It removes that factor on deactivation.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "贪婪咕呱钟", menuName = "增强效果/奇物/贪婪咕呱钟")]
public class GreedClockEnhancementSO : EnhancementSO
{
    [Header("贪婪咕呱钟配置")]
    public float priceIncreasePercent = 30f; 

    public override Enhancement CreateInstance()
    {
        return new GreedClockEnhancement(this);
    }
}

public class GreedClockEnhancement : CurioEnhancement
{
    private float priceIncreasePercent;

    public GreedClockEnhancement(EnhancementSO template) : base(template)
    {
        var settings = template as GreedClockEnhancementSO;
        this.priceIncreasePercent = settings.priceIncreasePercent;
    }

    public override void Activate()
    {
        // The percent increase becomes a factor: the default 30 gives (100 + 30) / 100 = 1.3, and
        // a value of 0 gives 1.0.
        AttributeManager.Instance.AddFloatMultiplier("ShopPriceMultiplier", (100 + priceIncreasePercent) / 100f, this.uniqueId);
    }

    public override void Deactivate()
    {
        AttributeManager.Instance.RemoveFloatMultiplier("ShopPriceMultiplier", this.uniqueId);
    }
}
