/*
 * Shows blessing cards in the shared full-screen effect view and picks the title, the color and
 * the loss layout from the effect type.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 祝福获得/失去/强化的全屏展示
/// </summary>
public class BlsEffectUIManager : CardEffectUIManager<BlessingCard>
{
    /// <summary>
    /// 展示单个祝福（逐一模式）
    /// </summary>
    public void Initialize(BlessingSelectableItem item, Action onComplete, BlessingUIEffectType type)
    {
        // A null item becomes an empty list, so the view opens with no cards.
        Initialize(item != null ? new List<BlessingSelectableItem> { item } : new List<BlessingSelectableItem>(), onComplete, type);
    }

    /// <summary>
    /// 同时展示多个祝福（统一模式）
    /// </summary>
    public void Initialize(List<BlessingSelectableItem> items, Action onComplete, BlessingUIEffectType type)
    {
        // Any type other than Loss or Enhance is treated as a gain.
        string title = type switch
        {
            BlessingUIEffectType.Loss => "失去祝福",
            BlessingUIEffectType.Enhance => "强化祝福",
            _ => "获得祝福"
        };
        var color = type switch
        {
            BlessingUIEffectType.Loss => lossColor,
            BlessingUIEffectType.Enhance => enhanceColor,
            _ => gainColor
        };
        Show(items, onComplete, title, color, type == BlessingUIEffectType.Loss, item =>
        {
            // Returning null for a missing item or blessing makes Show skip that entry.
            if (item == null || item.GetBlessing() == null) return null;
            BlessingCard card = SpawnCard();
            card.Initialize(item);
            return card;
        });
    }
}
