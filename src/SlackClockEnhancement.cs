/*
 * While active, lowers the ChoosableBlessingCount attribute by registering blessingReduction (-1
 * by default) as an int modifier keyed by this instance's uniqueId.
 */
using UnityEngine;

/// <summary>
/// 摆烂躺平咕呱钟的ScriptableObject定义
/// </summary>
[CreateAssetMenuAttribute(fileName = "摆烂躺平咕呱钟", menuName = "增强效果/奇物/摆烂躺平咕呱钟")]
public class SlackClockEnhancementSO : EnhancementSO
{
    [Header("摆烂躺平咕呱钟配置")]
    public int blessingReduction = -1;
    
    public override Enhancement CreateInstance()
    {
        return new SlackClockEnhancement(this);
    }
}

/// <summary>
/// 摆烂躺平咕呱钟实现
/// 本模式中祝福选择量-1
/// </summary>
public class SlackClockEnhancement : CurioEnhancement
{
    private int blessingReduction;
    
    public SlackClockEnhancement(EnhancementSO template) : base(template)
    {
        var slackTemplate = template as SlackClockEnhancementSO;
        blessingReduction = slackTemplate.blessingReduction;
    }
    
    public override void Activate()
    {
        Singleton<AttributeManager>.Instance.AddIntModifier("ChoosableBlessingCount", blessingReduction, uniqueId);
    }

    
    public override void Deactivate()
    {
        // Removal uses the same attribute name and uniqueId key as Activate, so the pair stays
        // matched for this instance.
        Singleton<AttributeManager>.Instance.RemoveIntModifier("ChoosableBlessingCount", uniqueId);
    }
}
